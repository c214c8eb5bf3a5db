/*
 * Supplies a Google Calendar timeline's activities one day at a time, walking from the last
 * requested day back to the first. For each day it asks GoogleCalendarImporter for that day's
 * events, passing factories that create Group and Activity entities bound to this timeline. The
 * results are lazy, so the importer is only called as the caller iterates. For example, startDate
 * 10 and endDate 12 give three importer calls, for days 12, 11 and 10.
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
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarActivityFetcher : IActivityFetcher
{
    readonly GlobalAppSettings globalAppSettings;
    readonly GoogleCalendarImporter googleCalendarImporter;
    readonly ITimelineEntityFactory timelineEntityFactory;

    public GoogleCalendarActivityFetcher(
        ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter,
        GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.googleCalendarImporter = googleCalendarImporter;
        this.globalAppSettings = globalAppSettings;
    }

    /// <summary>
    ///     Called by ManicTime. Returns the activities for the given days.
    ///     Activities cant overlap and must be ordered by end time
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        bool matchAdditionalData)
    {
        // Throws InvalidCastException if any other Timeline type is passed in.
        var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;

        // Read once per enumeration, so every day in this request uses the same shift.
        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

        // Runs newest day first; if startDate is greater than endDate, nothing is yielded. Each
        // day's window runs from its shifted start up to the next day value's shifted start.
        // Within one day, events are sorted by descending end time.
        for (var dayStart = endDate; dayStart >= startDate; dayStart--)
            foreach (var activity in
                     googleCalendarImporter.GetEvents(googleCalendarTimeline.TimelineKey,
                             () => timelineEntityFactory.Create<Group>(timeline),
                             () => timelineEntityFactory.Create<Activity>(timeline),
                             googleCalendarTimeline.CalendarsToShow,
                             dayStart.AsStartDateTime((TimeSpan)dayStartShift), (dayStart + 1).AsStartDateTime((TimeSpan)dayStartShift))
                         .OrderByDescending(a => a.EndTime))
                yield return activity;
    }
}
