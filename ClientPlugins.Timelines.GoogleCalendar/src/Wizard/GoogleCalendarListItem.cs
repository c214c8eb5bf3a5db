/*
 * Holds one calendar row for the wizard's checklist: the calendar's Id, its Summary shown as Name,
 * and whether it is ticked.
 */
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public class GoogleCalendarListItem
{
    /// <summary>
    /// Leaves Id and Name null and IsChecked false until they are set.
    /// </summary>
    public GoogleCalendarListItem() { }

    public GoogleCalendarListItem(CalendarListEntry entry, bool isSelected)
    {
        Id = entry.Id;
        Name = entry.Summary;
        IsChecked = isSelected;
    }

    public bool IsChecked { get; set; }
    public string Name { get; set; }
    public string Id { get; set; }
}
