/*
 * Builds day-view activities straight from the Google Calendar API. GetEvents loads the stored
 * credential for the timeline and lists the account's calendars. For each calendar named in
 * calendarsToShow, it requests the window's events and makes one Group for the calendar and one
 * Activity per event. Event times are moved to the offset given by the day start shift in the
 * global settings.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Calendar.v3.Data;
using System.IO;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.GoogleCalendar;

public partial class GoogleCalendarImporter(GlobalAppSettings globalAppSettings)
{
    public Activity[] GetEvents(
        string timelineKey,
        Func<Group> groupCreator,
        Func<Activity> activityCreator,
        string calendarsToShow,
        DateTime startDayTime,
        DateTime endDayTime)
    {
        // ToOffset keeps the instant and only changes the offset, so with a two-hour shift 10:00Z
        // reads 12:00+02:00.
        var timeOffset = (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift();
        var credential = GoogleCalendarCredentialHelper.GetUserCredentials(timelineKey);
        var service = new CalendarServiceFactory().Create(credential);
        var activities = new List<Activity>();

        foreach (var calendar in GetCalendarEntries(service))
        {
            // This is a substring test on the text, so a calendar counts whenever its id appears
            // anywhere inside calendarsToShow.
            if (!calendarsToShow.Contains(calendar.Id))
                continue;

            var request = service.Events.List(calendar.Id);
            request.TimeMin = startDayTime;
            request.TimeMax = endDayTime;
            request.ShowDeleted = false;
            // SingleEvents expands recurring events into separate instances, which Google requires
            // before it will order by start time.
            request.SingleEvents = true;
            request.MaxResults = 800;
            request.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;

            // Execute runs once and no page token is followed, so at most 800 events come back per
            // calendar. A null Items becomes an empty list.
            var events = request.Execute().Items ?? [];
            var group = groupCreator();
            group.DisplayName = calendar.Summary;
            group.DescriptionForEditing = $"Group for Google Calendar. Id: {calendar.Id} Calendar: {calendar.Summary}";

            foreach (var calendarEvent in events)
            {
                var activity = activityCreator();
                activity.Group = group;

                activity.IsFilteredOut = false;
                // ColorId is read as hex into the alpha channel over a fixed grey. ColorId 10
                // gives alpha 16, and no ColorId gives 80 hex, which is 128.
                activity.Color = System.Windows.Media.Color.FromArgb(
                    byte.Parse(calendarEvent.ColorId != null ? calendarEvent.ColorId : "80", System.Globalization.NumberStyles.HexNumber),
                    128, 128, 128);

                var startDateTime = calendarEvent.Start.DateTimeDateTimeOffset.HasValue
                    ? calendarEvent.Start.DateTimeDateTimeOffset.Value.ToOffset(timeOffset)
                    : DateTimeOffset.Parse(calendarEvent.Start.Date).ToOffset(timeOffset);

                var endDateTime = calendarEvent.End.DateTimeDateTimeOffset.HasValue
                    ? calendarEvent.End.DateTimeDateTimeOffset.Value.ToOffset(timeOffset)
                    : DateTimeOffset.Parse(calendarEvent.End.Date).ToOffset(timeOffset);

                activity.StartTime = startDateTime;
                activity.EndTime = endDateTime;

                activity.DescriptionForEditing = calendarEvent.Description ?? "";
                activity.Title = calendarEvent.Summary;
                activity.AdditionalData = "Event: " + calendarEvent.Summary;

                activities.Add(activity);
            }
        }

        return activities.ToArray();
    }

    private IEnumerable<CalendarListEntry> GetCalendarEntries(CalendarService service)
    {
        // Only the first page of the calendar list is read.
        return service.CalendarList.List().Execute().Items;
    }
}
