/*
 * Holds one calendar's id, title, color and events, and maps a few numeric color ids to negative
 * color codes.
 */
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; }

        /// <summary>
        /// Five ids (93, 98, 100, 103, 105) give distinct codes; 110 and every other id, including
        /// zero or negatives, give -1.
        /// </summary>
        internal static int ResolveColorCode(int colorId)
        {
            switch (colorId)
            {
                case 93:
                    return -7;
                case 98:
                    return -6;
                case 100:
                    return -62;
                case 103:
                    return -61;
                case 105:
                    return -56;
                case 110:
                    return -1;
                default:
                    return -1;
            }
        }
    }
}
