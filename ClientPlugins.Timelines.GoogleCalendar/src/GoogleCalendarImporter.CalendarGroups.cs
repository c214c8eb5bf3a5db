/*
 * Turns the calendars chosen for a timeline into day-view groups and activities. GetEvents waits
 * on GoogleCalendarService, which gives one group per calendar. It makes a Group from each
 * calendar's title, colour and id, and an Activity for each timed event that overlaps the window,
 * clipped to it. This constructor chains to the primary constructor in the other part and adds the
 * calendar service.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings) : this(globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // Blocks the calling thread until the service call finishes. ToArray then runs the
            // query once, so each calendar gets exactly one group, even a calendar with no
            // qualifying events.
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(calendarGroup =>
                {
                    var group = createGroup();
                    group.DisplayName = calendarGroup.Title;
                    group.DisplayKey = group.DisplayName;
                    group.Color = calendarGroup.Color;
                    group.SourceId = calendarGroup.Id;
                    // All-day events are dropped. An event counts when it starts before to and
                    // ends after from, so an event that ends exactly at from is left out.
                    return calendarGroup.CalendarEvents.Where(calendarEvent => !calendarEvent.IsAllDay && calendarEvent.StartTime < to && calendarEvent.EndTime > from).Select(calendarEvent =>
                        {
                            var activity = createActivity();
                            activity.SourceId = calendarEvent.Id;
                            // A null or empty location adds nothing; otherwise the name reads
                            // Summary (Location).
                            activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location})");
                            activity.AdditionalData = calendarEvent.Description;
                            activity.IsActive = true;
                            activity.Group = group;
                            if (!calendarEvent.IsAllDay)
                            {
                                // Clipping to the window: with from 08:00, to 18:00 and an event
                                // from 07:00 to 09:00, the activity runs from 08:00 to 09:00.
                                activity.StartTime = from > calendarEvent.StartTime ? from : calendarEvent.StartTime;
                                activity.EndTime = to < calendarEvent.EndTime ? to : calendarEvent.EndTime;
                            }
                            else
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                            }
                            return activity;
                        });
                }).ToArray();
        }
    }
}
