/*
 * Exercises the Google Calendar plug-in with tokens stored through Google's FileDataStore under a
 * new key for each timeline. Timelines are built through PluginHost.CreateTimeline from
 * TimelineKey and CalendarsToShow. The tests check the fetcher, the day-view loader, the
 * add-timeline wizard, removal of a timeline and the conversion of Google events. A key with no
 * stored token ("no-token") is how the Unauthorized paths are reached.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Shared.DayStartShifting;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;
using Xunit;

namespace Tests;

[Collection("host")]
public class GoogleCalendarTests(HostFixture fixture)
{
    // A token stored for a new timeline key, as sign-in stores it.
    static string StoreToken()
    {
        // A new GUID for each call keeps tests from sharing a stored token.
        var timelineKey = Guid.NewGuid().ToString();
        // With true, the folder is taken as a full path next to the test binaries rather than
        // under the user's application data. The token is issued now and lasts an hour, so it
        // stays valid for the whole test.
        new FileDataStore(Path.Combine(AppContext.BaseDirectory, "GoogleCalendarTokens"), true)
            .StoreAsync(timelineKey, new TokenResponse { AccessToken = "google-token", TokenType = "Bearer", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow })
            .Wait();
        return timelineKey;
    }

    /// <summary>
    /// CalendarsToShow is a JSON array and is parsed as one, while a key that isn't JSON falls back
    /// to a plain string.
    /// </summary>
    GoogleCalendarTimeline Timeline(string timelineKey, string calendars) => (GoogleCalendarTimeline)fixture.Host.CreateTimeline(
        GoogleCalendarLoaderPlugin.SourceTypeName, [$"TimelineKey={timelineKey}", $"CalendarsToShow={calendars}"]);

    [Fact]
    public void Fetcher_shows_the_timed_events_of_the_chosen_calendars_day_by_day()
    {
        var timeline = Timeline(StoreToken(), """["work","home","empty"]""");
        var fetcher = fixture.Host.Registry.ActivityFetchers[GoogleCalendarLoaderPlugin.SourceTypeName];

        // The list is compared in order: the fetcher gives day 11 before day 10, and later events
        // before earlier ones within a day. The "empty" calendar adds nothing, and Standup gets
        // its location appended.
        var activities = fetcher.Enumerate(timeline, new DateTime(2026, 12, 10).FromUnshiftedDateTime(), new DateTime(2026, 12, 11).FromUnshiftedDateTime(), null, false)
            .Select(a => $"{a.StartTime:dd HH:mm}-{a.EndTime:HH:mm} {a.DisplayName} [{a.Group.DisplayName} {a.Group.Color}]")
            .ToArray();

        // The night flight crosses midnight: each day shows its own part of it.
        Assert.Equal(
        [
            "11 14:00-15:00 Review [Work -7]",
            "11 00:00-02:00 Night flight [Home -6]",
            "10 22:00-00:00 Night flight [Home -6]",
            "10 17:00-18:00 Dentist [Home -6]",
            "10 09:00-09:30 Standup (Room 1) [Work -7]"
        ], activities);
    }

    [Fact]
    public void Day_view_loads_the_span_or_hands_back_the_missing_token()
    {
        var loaded = fixture.Host.RunTimeline(Timeline(StoreToken(), """["home"]"""), new DateTime(2026, 12, 10), new DateTime(2026, 12, 11));
        var unauthorized = fixture.Host.RunTimeline(Timeline("no-token", """["home"]"""), new DateTime(2026, 12, 10), new DateTime(2026, 12, 11));

        // The last field is the group's DisplayName, which is the calendar's name.
        Assert.Contains("day view\tactivity\t2026-12-10 17:00\t2026-12-10 18:00\tDentist\tHome", loaded);
        // A missing token comes back through the loader's callback as an error, which RunTimeline
        // writes as a "day view error" line.
        Assert.Contains(unauthorized, line => line.StartsWith("day view error") && line.Contains("Unauthorized"));
    }

    [Fact]
    public async Task Wizard_marks_the_calendars_the_edited_timeline_shows()
    {
        var wizard = (AddGoogleCalendarTimelineViewModel)fixture.Host.Registry.AddTimelineViewModelFactories[GoogleCalendarLoaderPlugin.SourceTypeName]();
        // The edited timeline is set before OnViewLoaded, so the list is marked from its
        // CalendarsToShow.
        wizard.State.EditedTimeline = Timeline(StoreToken(), """["home","other"]""");

        // The list loads asynchronously, so the test polls up to 50 times, 100 ms apart, until it
        // is visible.
        wizard.OnViewLoaded(false);
        for (var attempt = 0; attempt < 50 && !wizard.CalendarListVisible; attempt++)
            await Task.Delay(100);

        Assert.Equal(["home", "other"], wizard.CalendarList.Where(calendar => calendar.IsChecked).Select(calendar => calendar.Id));
        // Four calendars are listed, and only the two the timeline shows are checked.
        Assert.Equal(4, wizard.CalendarList.Length);

        // Without a valid token the list can't be read, and the wizard shows why.
        var signedOut = (AddGoogleCalendarTimelineViewModel)fixture.Host.Registry.AddTimelineViewModelFactories[GoogleCalendarLoaderPlugin.SourceTypeName]();
        signedOut.State.EditedTimeline = Timeline("no-token", """["home"]""");
        signedOut.OnViewLoaded(false);
        for (var attempt = 0; attempt < 50 && signedOut.Error == null; attempt++)
            await Task.Delay(100);

        // If no error ever arrives, Error?.Message is null and the assertion fails rather than
        // throwing.
        Assert.Contains("Unauthorized", signedOut.Error?.Message);
    }

    [Fact]
    public void Removing_a_Google_timeline_clears_its_settings_only()
    {
        // Removing a timeline needs no stored token, so "key" serves here.
        var google = Timeline("key", """["home"]""");
        var outlook = fixture.Host.CreateTimeline(OutlookCalendarLoaderPlugin.SourceTypeName, ["UseCategories=true"]);

        fixture.Host.TimelineServices.TimelineEvents.OnTimelineRemoved(google);
        fixture.Host.TimelineServices.TimelineEvents.OnTimelineRemoved(outlook);

        Assert.Empty(google.Properties);
        // UseCategories was set as a bool property through CreateTimeline, and the Google removal
        // handling leaves the Outlook timeline alone.
        Assert.True(((OutlookCalendarTimeline)outlook).UseCategories);
    }

    [Fact]
    public void Google_events_become_calendar_events_timed_or_all_day()
    {
        // 09:00+01:00 is 08:00 UTC, and StartTime is that instant in the machine's local time, for
        // example 08:00 on a UTC machine.
        var timed = CalendarEvent.FromGoogleEvent(new Event
        {
            Id = "1", Summary = "Call",
            Start = new EventDateTime { DateTimeRaw = "2026-12-10T09:00:00+01:00" },
            End = new EventDateTime { DateTimeRaw = "2026-12-10T10:00:00+01:00" }
        });
        // Date-only values mark an all-day event, and Google's end date is exclusive, so a one-day
        // holiday runs from midnight on the 10th to midnight on the 11th.
        var allDay = CalendarEvent.FromGoogleEvent(new Event
        {
            Id = "2", Summary = "Holiday",
            Start = new EventDateTime { Date = "2026-12-10" },
            End = new EventDateTime { Date = "2026-12-11" }
        });

        Assert.False(timed.IsAllDay);
        Assert.Equal(new DateTimeOffset(2026, 12, 10, 8, 0, 0, TimeSpan.Zero).LocalDateTime, timed.StartTime);
        Assert.True(allDay.IsAllDay);
        Assert.Equal(new DateTime(2026, 12, 10), allDay.StartTime);
        Assert.Equal(new DateTime(2026, 12, 11), allDay.EndTime);
    }
}
