/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into host activities
 * and groups, and lists the calendar folders a user can pick from. GetEvents attaches to or starts
 * Outlook and loads its categories as candidate groups. For each configured calendar it restricts
 * items to the requested window, clips or widens each one to that window, and assigns a group by
 * category or by subject. GetAllCalendarFolders walks the MAPI folder tree through the recursive
 * GetCalendarFolder. COM objects are released with Marshal.ReleaseComObject once they are no
 * longer needed, and the application object is released in a finally block.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// OutlookCalendarImporter
    /// </summary>
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// This method reads outlook calendar events 
        /// </summary>
        public static Activity[] GetEvents(
            List<OutlookCalendar> outlookCalendars,
            bool useCategories,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            // Declared outside the try so the finally block can release whichever application
            // object was obtained, even if a later call throws.
            object outlookApp = null;
            try
            {
                try
                {
                    try
                    {
                        // Attaching to a running Outlook instance is tried first; a COMException
                        // from this call or from the retry below falls through to creating a new
                        // instance.
                        outlookApp = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException e)
                    {
                        //This is a workaround of this issue: https://support.microsoft.com/en-us/topic/c-cannot-create-an-instance-of-the-abstract-class-or-interface-validatenames-for-the-outlook-microsoft-interop-0e48d4b4-6d90-a87f-bcda-6c42ee929e22
                        //It happens on some computers and does not on some others
                        if (!e.Message.Contains("CLSID"))
                        {
                            throw;
                        }

                        // A FileNotFoundException whose message mentions CLSID is logged and the
                        // attach is attempted a second time; any other FileNotFoundException was
                        // rethrown above.
                        ApplicationLog.WriteError(e);
                        outlookApp = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException e)
                {
                    ApplicationLog.WriteError(e);
                    // Falls back to launching Outlook from its ProgID when no running instance
                    // could be obtained.
                    outlookApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // nameSpace serves the GetFolderFromID lookups, and calendars serves the
                // categories and the default folder; both come from GetNamespace("MAPI") and both
                // are released after the calendar loop.
                var nameSpace = outlookApp!.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, outlookApp, new object[] { "MAPI" });
                var allEvents = new List<Activity>();
                // Holds the category groups built below together with the current calendar's
                // default group.
                var calendarGroups = new OutlookGroups();

                var calendars = outlookApp.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, outlookApp, new object[] { "MAPI" });

                // Category loading is optional: a COMException here is swallowed, leaving
                // calendarGroups without category groups while events are still imported.
                try
                {
                    var allGroups = (System.Collections.IEnumerable)calendars!.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, calendars, Array.Empty<object>());
                    if (allGroups != null)
                    {
                        foreach (var outlookCategory in allGroups)
                        {
                            var group = getNewGroup();
                            // A category's Name is used as display name, display key and source
                            // id, and its Outlook color value is mapped to a host color.
                            group.DisplayName = outlookCategory!.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, outlookCategory, Array.Empty<object>()).ToString();
                            group.DisplayKey = group.DisplayName;
                            group.Color = OutlookGroups.MapOutlookColorToColor((int)outlookCategory.GetType().InvokeMember("Color", System.Reflection.BindingFlags.GetProperty, null, outlookCategory, Array.Empty<object>())!);
                            group.SourceId = group.DisplayName;
                            calendarGroups.Add(group);
                        }

                        Marshal.ReleaseComObject(allGroups);
                    }
                }
                catch (COMException)
                {
                }

                // Overlap filter for Restrict: an item matches when it starts before to and ends
                // after from. With from 09:00 and to 17:00, an 08:00–10:00 meeting passes, while a
                // 17:00–18:00 one does not because its start is not before 17:00.
                var filter = "[Start] < '" + to.ToString(DateTimeHelper.OutlookFilteringDateFormat) + "' AND [End] > '" + from.ToString(DateTimeHelper.OutlookFilteringDateFormat) + "'";

                foreach (var outlookCalendar in outlookCalendars)
                {
                    //------------------------------------------------------------
                    // https://msdn.microsoft.com/en-us/library/office/ff867476(v=office.15).aspx
                    // olFolderCalendar = 9
                    object cal = outlookCalendar.OutlookCalendarId == null
                            ? calendars!.GetType().InvokeMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, null, calendars, new object[] { 9 })
                            : nameSpace!.GetType().InvokeMember("GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, null, nameSpace, new object[] { outlookCalendar.OutlookCalendarId });

                    // A calendar with no OutlookCalendarId reads the default calendar folder;
                    // otherwise the folder is fetched by its stored entry id.
                    object calItems = cal!.GetType().InvokeMember("Items", System.Reflection.BindingFlags.GetProperty, null, cal, null);

                    // A fresh default group, named and colored from this calendar's settings,
                    // replaces the previous calendar's default before this calendar's items are
                    // read; its SourceId is null for the default calendar.
                    var defaultGroup = getNewGroup();
                    defaultGroup.Color = outlookCalendar.Color;
                    defaultGroup.DisplayName = outlookCalendar.Name;
                    defaultGroup.DisplayKey = defaultGroup.DisplayName;
                    defaultGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    calendarGroups.SetDefaultGroup(defaultGroup);

                    // Sorting by Start comes before setting IncludeRecurrences and calling
                    // Restrict, which is the order the Outlook object model needs for recurring
                    // appointments to be expanded into separate occurrences within the filter.
                    calItems!.GetType().InvokeMember("Sort", System.Reflection.BindingFlags.InvokeMethod, null, calItems, new object[] { "[Start]", false });
                    calItems.GetType().InvokeMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, null, calItems, new object[] { true });
                    object restrictItems = calItems.GetType().InvokeMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, null, calItems, new object[] { filter });
                    object item = restrictItems!.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, restrictItems, null);

                    // Subject groups are created per calendar, so the same subject in two
                    // calendars yields two separate groups.
                    var subjectGroups = new Dictionary<string, Group>();

                    while (item != null)
                    {
                        var start = (DateTime)item.GetType().InvokeMember("Start", System.Reflection.BindingFlags.GetProperty, null, item, null)!;
                        var end = (DateTime)item.GetType().InvokeMember("End", System.Reflection.BindingFlags.GetProperty, null, item, null)!;
                        bool isAllDay = (bool)item.GetType().InvokeMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null, item, null)!;

                        //filter out events that not in timeframe (either because events does not belog to period or it is all day event that belongs to period that would be lost after unshifting)
                        if (!isAllDay && start <= to && end >= from && start < end || isAllDay && start.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift))
                        {
                            // Reached for a timed item that overlaps from..to and has Start before
                            // End. It is also reached for an all-day item whose start, after
                            // FromUnshiftedDateTime, is no later than
                            // from.AsStartDate(dayStartShift). Other items are skipped but still
                            // released below.
                            var subject = item.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString()!;
                            var description = item.GetType().InvokeMember("Body", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString()!;
                            var location = item.GetType().InvokeMember("Location", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString()!;
                            var id = item.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString()!;
                            var busyStatus = item.GetType().InvokeMember("BusyStatus", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString()!;
                            var activity = getNewActivity();
                            activity.SourceId = id;
                            // A non-empty location is appended in brackets: subject "Review" with
                            // location "Room 2" gives "Review [Room 2]".
                            activity.DisplayName = subject + (!string.IsNullOrEmpty(location) ? " [" + location + "]" : "");

                            var eventCategory = item.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString()!;

                            if (useCategories)
                            {
                                // With categories enabled, the item's raw Categories text is
                                // passed to GetGroup and subject grouping is not used.
                                activity.Group = calendarGroups.GetGroup(eventCategory);
                            }
                            else
                            {
                                // Keys are lowercased, so "Standup" and "standup" share one group.
                                // That group's display name keeps the casing of the first item
                                // seen, and its color comes from
                                // RandomColorGenerator.GetRandomColor called with that subject.
                                if (!subjectGroups.ContainsKey(subject.ToLower()))
                                {
                                    var group = getNewGroup();
                                    group.DisplayName = subject;
                                    group.DisplayKey = group.DisplayName;
                                    group.Color = RandomColorGenerator.GetRandomColor(subject);
                                    group.SourceId = subject;
                                    subjectGroups.Add(subject.ToLower(), group);
                                }

                                activity.Group = subjectGroups[subject.ToLower()];
                            }

                            // Combines status and body: both empty gives an empty string, only a
                            // body gives the body, only a status X gives "Status: X", and both
                            // give the status line, a newline, then the body.
                            activity.AdditionalData = string.IsNullOrEmpty(busyStatus) && string.IsNullOrEmpty(description)
                                ? ""
                                : string.IsNullOrEmpty(busyStatus)
                                    ? description
                                    : string.IsNullOrEmpty(description)
                                        ? "Status: " + busyStatus
                                        : "Status: " + busyStatus + Environment.NewLine + description;

                            // All-day items are stretched to the whole requested window and marked
                            // active, instead of keeping their own start and end.
                            if (isAllDay)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = true;
                            }
                            else
                            {
                                // Timed items are clipped to the window: an 08:00–10:00 item with
                                // from 09:00 becomes 09:00–10:00.
                                activity.StartTime = from > start ? from : start;
                                activity.EndTime = to < end ? to : end;
                            }

                            allEvents.Add(activity);
                        }

                        // Each item is released before GetNext fetches the following one, whether
                        // or not it became an activity.
                        Marshal.ReleaseComObject(item);
                        item = restrictItems!.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, restrictItems, null);
                    }

                    // Per-calendar COM objects are released in reverse order of acquisition once
                    // the item loop ends.
                    Marshal.ReleaseComObject(restrictItems);
                    Marshal.ReleaseComObject(calItems);
                    Marshal.ReleaseComObject(cal);
                }

                Marshal.ReleaseComObject(calendars);
                Marshal.ReleaseComObject(nameSpace);

                return allEvents.ToArray();
            }
            finally
            {
                if (outlookApp != null)
                {
                    // Runs on success and on any exception, so the application object is released
                    // even when enumeration fails.
                    Marshal.ReleaseComObject(outlookApp);
                }
            }
        }

        /// <summary>
        /// This method returns all the available calendars on the user's computer
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            // Unlike GetEvents, this creates the application object from its ProgID without first
            // trying to attach to a running instance.
            dynamic outlookApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            try
            {
                dynamic nameSpace = outlookApp!.GetNamespace("MAPI");
                dynamic folders = nameSpace.Folders;

                var calendarFolders = new List<OutlookCalendarFolder>();
                // Starts the walk at the store level with an empty prefix and level 0.
                GetCalendarFolder(calendarFolders, "", folders, 0);

                Marshal.ReleaseComObject(nameSpace);
                Marshal.ReleaseComObject(folders);

                return calendarFolders;
            }
            finally
            {
                if (outlookApp != null)
                {
                    Marshal.ReleaseComObject(outlookApp);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that appends each visited folder whose DefaultItemType is 1, naming it
        /// by its parent path joined with a separator. It descends into the children of such
        /// folders at any depth, and into the children of any folder while level is 0 or 1. A
        /// failure on one folder is logged and the walk continues with its next sibling.
        /// </summary>
        private static void GetCalendarFolder(List<OutlookCalendarFolder> calendarFolders, string prefix, dynamic folders, int level)
        {
            var folder = folders.GetFirst();
            while (folder != null)
            {
                try
                {
                    var defaultItemType = folder.DefaultItemType;

                    if (defaultItemType == 1)
                    {
                        var name = folder.Name;
                        var id = folder.EntryID;

                        // A top-level match uses its bare name; deeper matches are prefixed with
                        // the accumulated path of parent folder names.
                        calendarFolders.Add(new OutlookCalendarFolder
                        {
                            Name = string.IsNullOrEmpty(prefix) ? name.ToString() : prefix + " â\x80º " + (name == null ? null : name.ToString()),
                            Id = id.ToString()
                        });
                    }

                    var subFolders = folder.Folders;

                    // A store root (level 0) and its direct children (level 1) are always
                    // descended into, but a level-2 folder whose DefaultItemType is not 1 is not.
                    if (defaultItemType == 1 || level <= 1)
                    {
                        GetCalendarFolder(calendarFolders, string.IsNullOrEmpty(prefix) ? folder.Name.ToString()! : prefix + " â\x80º " + (folder.Name == null ? null : folder.Name.ToString()), subFolders, level + 1);
                    }

                    Marshal.ReleaseComObject(subFolders);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
                finally
                {
                    Marshal.ReleaseComObject(folder);
                    // GetNext is called in finally, so a folder that threw still advances the loop
                    // instead of being visited again.
                    folder = folders.GetNext();
                }
            }
        }
    }
}
