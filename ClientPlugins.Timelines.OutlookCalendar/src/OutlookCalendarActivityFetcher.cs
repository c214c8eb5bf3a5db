/*
 * Yields calendar activities for a range of days, working back from the last day, by asking
 * OutlookCalendarImporter for each day's events and returning each day's batch sorted by end time,
 * latest first. The injected factory makes the groups and activities the importer fills in, tied
 * to the timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;

    public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
    {
        // The shift is read once, so every day in one enumeration uses the same day boundary.
        DayStartShift shift = _globalAppSettings.GetSnapshot().GetDayStartShift();
        // If startDate is after endDate, nothing is yielded.
        for (int day = endDate; day >= startDate; day--)
        {
            // A timeline of any other type throws here, on first iteration rather than at the
            // call.
            OutlookCalendarTimeline tl = (OutlookCalendarTimeline)timeline;
            // Both bounds use the same shift, so each day's window ends where the previous one
            // starts.
            Activity[] activities = OutlookCalendarImporter.GetEvents(
                tl.OutlookCalendars,
                tl.UseCategories,
                () => _timelineEntityFactory.Create<Group>(tl),
                () => _timelineEntityFactory.Create<Activity>(tl),
                day.AsStartDateTime((TimeSpan)shift),
                (day + 1).AsStartDateTime((TimeSpan)shift),
                (TimeSpan)shift);

            foreach (Activity a in activities.OrderByDescending(a => a.EndTime))
            {
                yield return a;
            }
        }
    }
}
