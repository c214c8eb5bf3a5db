/*
 * Drives the Exchange calendar plug-in through the host over 10 and 11 December 2026. Timelines
 * come from PluginHost.CreateTimeline with name=value settings, and the registered fetcher and the
 * day-view loader (through RunTimeline) are checked against the same events. The importer is also
 * called directly, with a login timeline and with a token timeline. The credentials test builds
 * its own fetcher, so the connected state it checks belongs to that test alone.
 */
using System;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Xunit;

namespace Tests;

[Collection("host")]
public class ExchangeCalendarTests(HostFixture fixture)
{
    static readonly DateTime December10 = new(2026, 12, 10);
    static readonly DateTime December11 = new(2026, 12, 11);

    /// <summary>
    /// CreateTimeline parses each value as JSON where it can, so "ReportAllocated=true" arrives as
    /// a bool, while values that aren't JSON, such as the token and the date, pass as plain
    /// strings.
    /// </summary>
    ExchangeCalendarTimeline Timeline(params string[] settings) => (ExchangeCalendarTimeline)fixture.Host.CreateTimeline(
        ExchangeCalendarLoaderPluginConstants.SourceTypeName, settings);

    /// <summary>
    /// These settings make a timeline count as signed in to Graph; without them, the credentials
    /// test shows, nothing is fetched.
    /// </summary>
    static readonly string[] Token = ["AccessToken=graph-token", "ValidUntilUtc=2030-01-01T00:00:00Z", "SerializedTokenCache=[]"];

    [Fact]
    public void Fetcher_groups_each_days_events()
    {
        var fetcher = fixture.Host.Registry.ActivityFetchers[ExchangeCalendarLoaderPluginConstants.SourceTypeName];

        var entities = fetcher.Enumerate(Timeline(Token), December10.FromUnshiftedDateTime(), December11.FromUnshiftedDateTime(), null, false).ToArray();
        // With the first and last day both set to the 11th, the fetcher covers that single day.
        var allocated = fetcher.Enumerate(Timeline([.. Token, "ReportAllocated=true"]), December11.FromUnshiftedDateTime(), December11.FromUnshiftedDateTime(), null, false);

        // Day 10 holds Planning and the free Lunch, whose subject is hidden; day 11 starts with the all-day Offsite,
        // and the call that crosses midnight starts a group of its own. Each entity is handed on once.
        Assert.Equal(["10 00:00 Planning", "11 00:00 Offsite", "11 00:00 Late call"], entities.OfType<Group>().Select(g => $"{g.StartTime:dd HH:mm} {g.Description}"));
        Assert.DoesNotContain(null, entities);
        Assert.Equal(entities.Distinct(), entities);
        Assert.Contains(entities, a => a is not Group && a.EndTime == new DateTime(2026, 12, 10, 13, 0, 0) && a.Description == null);
        // Allocated, the one-day Offsite (Friday to Saturday) lasts its day.
        Assert.Contains(allocated, a => a is not Group && a.Description == "Offsite" && a.EndTime == December11.AddDays(1));
    }

    [Fact]
    public void Day_view_hides_free_subjects_and_shows_all_day_events_unless_allocated()
    {
        // RunTimeline returns fetcher lines, then day-view lines, then setting lines, and the
        // assertions here pick out the day-view ones.
        var shown = fixture.Host.RunTimeline(Timeline(Token), December10, December11).ToArray();
        var allocated = fixture.Host.RunTimeline(Timeline([.. Token, "ReportAllocated=true"]), December10, December11).ToArray();

        Assert.Contains("day view\tactivity\t2026-12-10 09:00\t2026-12-10 10:00\tPlanning\t", shown);
        // Both text fields are empty because the free Lunch has neither a display name nor a
        // description and belongs to no group.
        Assert.Contains("day view\tactivity\t2026-12-10 12:00\t2026-12-10 13:00\t\t", shown);
        Assert.Contains("day view\tactivity\t2026-12-11 00:00\t2026-12-12 00:00\tOffsite\t", shown);
        // With ReportAllocated, the all-day Offsite is left out of the day view, even though the
        // fetcher still gives it.
        Assert.DoesNotContain(allocated, line => line.StartsWith("day view") && line.Contains("Offsite"));
    }

    [Fact]
    public void Credentials_are_taken_from_a_saved_timeline()
    {
        // The fetcher is built here with its own credentials rather than taken from the container.
        var credentials = new Office365Credentials();
        var service = new Office365CalendarService(credentials, new Office365Authentication(credentials), new TimelinesMessageClient());
        var fetcher = new ExchangeCalendarActivityFetcher(fixture.Host.Registry, credentials, service, null, new GlobalAppSettings());
        var day = December10.FromUnshiftedDateTime();

        // Enumerate may yield null entries, which RunTimeline skips, so "nothing fetched" here
        // means no entry that isn't null.
        Assert.DoesNotContain(fetcher.Enumerate(Timeline(), day, day, null, false), entity => entity != null);
        Assert.False(credentials.IsConnected);
        Assert.Contains(fetcher.Enumerate(Timeline(Token), day, day, null, false), entity => entity != null);
        Assert.True(credentials.IsConnected);
    }

    [Fact]
    public void Importer_reads_Exchange_Web_Services_with_a_login_or_Graph_with_a_token()
    {
        var service = fixture.Host.Container.GetInstance<Office365CalendarService>();
        // The decoder strips "encrypted:", so EncryptedPassword=encrypted:secret reaches the login
        // as "secret"; the shift is zero, so the times below are not moved.
        Activity[] Import(ExchangeCalendarTimeline timeline) => ExchangeCalendarImporter.GetEvents(
            timeline, () => new Group(), () => new Activity(), December10, December11, service, password => password.Replace("encrypted:", ""), TimeSpan.Zero);

        var login = Timeline("Login=user@example.com", "EncryptedPassword=encrypted:secret");
        var withToken = Timeline(Token);
        // The token timeline's settings go into the container's Office365Credentials before any
        // import runs, and the service given to the importer comes from the same container.
        fixture.Host.Container.GetInstance<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(withToken);

        // The display names carry the location and category in parentheses, and the login import
        // lists Away at 00:00 before Budget at 10:00.
        Assert.Equal(["Away 00:00", "Budget (Room 2) (Category: Finance) 10:00"],
            Import(login).Select(a => $"{a.DisplayName} {a.StartTime:HH:mm}"));
        Assert.Equal(["Planning (Room 3) (Category: Blue)", "Lunch"],
            Import(withToken).Select(a => a.DisplayName));
        // Assert.Throws<Exception> needs exactly Exception, not a subclass; a timeline with
        // neither login nor token fails with "wasn't authenticated".
        Assert.Contains("wasn't authenticated", Assert.Throws<Exception>(() => Import(Timeline())).Message);
    }
}
