/*
 * Pairs an Outlook calendar folder with a flag telling whether it is checked.
 */
namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem
    {
        public OutlookCalendarFolder OutlookCalendarFolder { get; set; }

        public bool IsChecked { get; set; }
    }
}
