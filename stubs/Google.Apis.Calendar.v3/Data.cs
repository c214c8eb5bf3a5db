// Stand-in for Google.Apis.Calendar.v3's data classes: the members the Google Calendar plug-in reads.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        [JsonProperty("items")]
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("colorId")]
        public string ColorId { get; set; }
    }

    /// <summary>
    /// Unlike the library's Events, this stub has no NextPageToken.
    /// </summary>
    public class Events
    {
        [JsonProperty("items")]
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("colorId")]
        public string ColorId { get; set; }

        [JsonProperty("start")]
        public EventDateTime Start { get; set; }

        [JsonProperty("end")]
        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        // An all-day event has a date; any other a date and time.
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("dateTime")]
        public string DateTimeRaw { get; set; }

        [JsonIgnore]
        public System.DateTimeOffset? DateTimeDateTimeOffset =>
            DateTimeRaw == null ? null : System.DateTimeOffset.Parse(DateTimeRaw, CultureInfo.InvariantCulture);

        [JsonIgnore]
        public System.DateTime? DateTime => DateTimeDateTimeOffset?.LocalDateTime;
    }
}
