/*
 * Loads Outlook calendar activities for the day view on a worker thread, so BeginLoad returns at
 * once. For every timeline it asks OutlookCalendarImporter for the window's events, using that
 * timeline's calendars and category setting. All timelines are reported together in a single
 * onLoadComplete call. A failure on any timeline reports every timeline as null, with that
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    // Read once per load, so every timeline in one call uses the same shift.
                    var dayStartShift = (TimeSpan)_globalAppSettings.GetSnapshot().GetDayStartShift();
                    // ToDictionary runs the importer for every timeline before the callback, so
                    // the callback comes only after all timelines are loaded.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t =>
                    {
                        var timeline = (OutlookCalendarTimeline)t;
                        var activities = OutlookCalendarImporter.GetEvents(
                            timeline.OutlookCalendars,
                            timeline.UseCategories,
                            () => _timelineEntityFactory.Create<Group>(timeline),
                            () => _timelineEntityFactory.Create<Activity>(timeline),
                            fromLocalTime,
                            toLocalTime,
                            dayStartShift);
                        return new DayViewLoadResult(activities, new Folder[0], null);
                    }), null);
                }
                catch (Exception e)
                {
                    // Also reached when the callback above throws; onLoadComplete is then called a
                    // second time.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
