/*
 * Reads Google calendars and events for the plugin. The constructor points the shared token folder
 * at contentDir. GetCredentialsAsync runs the sign-in and stores the token under the timeline key,
 * and the list methods load that stored token. The folder is static, so the last instance
 * constructed decides where every token is read and written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarService
{
    public GoogleCalendarService(string contentDir)
    {
        GoogleCalendarCredentialHelper.TokenFolder = Path.Combine(contentDir, "GoogleCalendarTokens");
    }

    /// <summary>
    ///     Signs in for read-only calendar access and stores the token under the timeline key.
    /// </summary>
    public Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
    {
        // The broker uses a stored token for the key when one exists and otherwise opens a browser
        // sign-in; either way the token is kept in the file store.
        return GoogleWebAuthorizationBroker.AuthorizeAsync(
            GoogleCalendarCredentialHelper.ClientSecrets,
            GoogleCalendarCredentialHelper.Scopes,
            timelineKey,
            cancellationToken,
            GoogleCalendarCredentialHelper.DataStore);
    }

    public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
    {
        var calendars = await CreateService(timelineKey).CalendarList.List().ExecuteAsync().ConfigureAwait(false);
        return (calendars.Items ?? []).Select(calendar => new GoogleCalendarListItem(calendar, false)).ToArray();
    }

    public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
    {
        var service = CreateService(timelineKey);
        var calendars = (await service.CalendarList.List().ExecuteAsync().ConfigureAwait(false)).Items ?? [];
        var groups = new List<CalendarGroup>();

        // A null calendarIds yields no groups. Groups follow the account's calendar order, not the
        // order of calendarIds.
        foreach (var calendar in calendars.Where(calendar => calendarIds != null && calendarIds.Contains(calendar.Id)))
        {
            var request = service.Events.List(calendar.Id);
            request.TimeMin = from;
            request.TimeMax = to;
            request.SingleEvents = true;
            request.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;

            // No MaxResults is set, so Google's default page size applies, and only the first page
            // is read.
            var events = (await request.ExecuteAsync().ConfigureAwait(false)).Items ?? [];
            groups.Add(new CalendarGroup
            {
                Id = calendar.Id,
                Title = calendar.Summary,
                Color = CalendarGroup.ResolveColorCode(int.TryParse(calendar.ColorId, out var colorId) ? colorId : 0),
                CalendarEvents = events.Select(CalendarEvent.FromGoogleEvent).ToArray()
            });
        }

        return groups.ToArray();
    }

    private static CalendarService CreateService(string timelineKey) =>
        new CalendarServiceFactory().Create(GoogleCalendarCredentialHelper.GetUserCredentials(timelineKey));
}
