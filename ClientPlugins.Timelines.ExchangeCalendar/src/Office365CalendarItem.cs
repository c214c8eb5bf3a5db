/*
 * Holds a Microsoft Graph event through lower-case properties that match Graph's JSON field names.
 * On top of these it offers JSON-ignored views: local start and end times, the subject, the
 * all-day flag, a free/busy test and a colour tag taken from the first category.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// An event of the user's calendar, as Microsoft Graph answers it.
    /// </summary>
    public class Office365CalendarItem
    {
        public string id { get; set; }

        public string subject { get; set; }

        public bool isAllDay { get; set; }

        public string showAs { get; set; }

        public DateTimeTimeZone start { get; set; }

        public DateTimeTimeZone end { get; set; }

        public EventLocation location { get; set; }

        public List<string> categories { get; set; }

        // Graph answers its times in UTC.
        [JsonIgnore]
        public DateTime Start => DateTime.SpecifyKind(start.dateTime, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// Works like Start: the dateTime is marked as UTC and converted to the machine's zone, so
        /// 09:00 becomes 11:00 on a machine at UTC+2.
        /// </summary>
        [JsonIgnore]
        public DateTime End => DateTime.SpecifyKind(end.dateTime, DateTimeKind.Utc).ToLocalTime();

        [JsonIgnore]
        public string Subject => subject;

        [JsonIgnore]
        public bool IsAllDayEvent => isAllDay;

        /// <summary>
        /// Only a showAs of exactly free, compared case-sensitively, counts as transparent;
        /// tentative or busy do not.
        /// </summary>
        [JsonIgnore]
        public bool IsTransparent => showAs == "free";

        /// <summary>
        /// Null when categories is missing or empty.
        /// </summary>
        [JsonIgnore]
        public string ColorTag => categories?.FirstOrDefault();

        public class DateTimeTimeZone
        {
            public DateTime dateTime { get; set; }
        }

        public class EventLocation
        {
            public string displayName { get; set; }
        }
    }
}
