/*
 * Defines a timeline whose settings live in the base Properties bag: the chosen Outlook calendars
 * and whether categories drive grouping. It also defines the per-calendar record of name, color
 * and folder id.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // On first read a new empty list is stored in Properties and returned, so callers that
            // add to the returned list change the stored setting.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>())!;
            set => Properties[nameof(OutlookCalendars)] = value;
        }

        public bool UseCategories
        {
            // A missing value is written back as false, so later reads find it stored.
            get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = false);
            set => Properties[nameof(UseCategories)] = value;
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }

    public class OutlookCalendar
    {
        public string Name { get; set; }

        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }
}
