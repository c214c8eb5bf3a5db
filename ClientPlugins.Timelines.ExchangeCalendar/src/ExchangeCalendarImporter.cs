/*
 * Turns calendar items for a from–to window into timeline activities. GetEvents picks the source:
 * when the timeline's Properties hold both Login and EncryptedPassword, it reads items through
 * ExchangeCalendarService with the decrypted password. Failing that, when AccessToken is set, it
 * waits on Office365CalendarService, and with neither it throws. Both GetActivities overloads then
 * map items the same way. All activities share one group, timed items are clipped to the window,
 * and an all-day item is kept only when its start matches the shifted window start, covering the
 * whole window as inactive.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.DayStartShifting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
	public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalendarService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
	{
		// Login and password win over an access token, and both keys must be present. The values
		// are cast to string, so a non-string value throws InvalidCastException.
		if (timeline.Properties.TryGetValue("Login", out object login) && timeline.Properties.TryGetValue("EncryptedPassword", out object encryptedPassword))
		{
			return GetActivities(getNewActivity, getNewGroup, ExchangeCalendarService.GetCalendarItems((string)login, decryptPassword((string)encryptedPassword), from, to).ToArray(), from, to, dayStartShift);
		}
		if (timeline.AccessToken != null)
		{
			// .Result blocks until the asynchronous fetch completes, and a failure there surfaces
			// wrapped in an AggregateException.
			Office365CalendarItem[] calendarItems = office365CalendarService.GetCalendarItems(from, to, timeline).Result;
			return GetActivities(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift);
		}
		throw new Exception("The timeline wasn't authenticated yet. Please go to the settings and authenticate it manually.");
	}

	private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, Office365CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
	{
		List<Activity> list = new List<Activity>();
		// One group is created per call and assigned to every activity returned, so all items from
		// one fetch fall under the same group.
		var group = getNewGroup();
		group.Color = ColorHelper.RgbValuesToColor(20, 79, 164);
		group.SourceId = "Exchange Calendar";
		group.DisplayName = "Exchange Calendar";
		group.DisplayKey = group.DisplayName;
		for (int index = 0; index < calendarItems.Length; index++)
		{
			Office365CalendarItem item = calendarItems[index];
			// An all-day item is skipped unless its start equals from after GetShiftedTime with
			// dayStartShift; here the start is compared as returned, without ToLocalTime.
			if (item.isAllDay)
			{
				var startTime = item.start.dateTime;
				if (from.GetShiftedTime(dayStartShift) != startTime)
				{
					continue;
				}
			}
			var newActivity = getNewActivity();
			newActivity.SourceId = item.id;
			// Example: subject "Sync", location "Room 1" and categories A and B give "Sync (Room
			// 1) (Category: A, B)". The location object itself is dereferenced, so it must not be
			// null.
			newActivity.DisplayName = item.subject + ((!string.IsNullOrEmpty(item.location.displayName)) ? (" (" + item.location.displayName + ")") : "") + ((item.categories != null && item.categories.Count > 0) ? (" (Category: " + string.Join(", ", item.categories) + ")") : "");
			newActivity.AdditionalData = item.subject;
			newActivity.Group = group;
			if (!item.isAllDay)
			{
				// Times are converted to local and clamped to the window. For a 09:00–17:00
				// window, an item from 08:00 to 10:00 becomes 09:00–10:00.
				newActivity.StartTime = (from > item.start.dateTime.ToLocalTime()) ? from : item.start.dateTime.ToLocalTime();
				newActivity.EndTime = (to < item.end.dateTime.ToLocalTime()) ? to : item.end.dateTime.ToLocalTime();
			}
			else
			{
				// A kept all-day item spans the full requested window and is marked inactive.
				newActivity.StartTime = from;
				newActivity.IsActive = false;
				newActivity.EndTime = to;
			}
			list.Add(newActivity);
		}
		return list.ToArray();
	}

	private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
	{
		List<Activity> list = new List<Activity>();
		var group = getNewGroup();
		group.Color = ColorHelper.RgbValuesToColor(20, 79, 164);
		group.SourceId = "Exchange Calendar";
		group.DisplayName = "Exchange Calendar";
		group.DisplayKey = group.DisplayName;
		for (int index = 0; index < calendarItems.Length; index++)
		{
			CalendarItemType item = calendarItems[index];
			if (item.IsAllDayEvent)
			{
				// Unlike the Office 365 overload, the start is converted to local time before it
				// is compared with the shifted window start.
				var localTime = item.Start.ToLocalTime();
				if (from.GetShiftedTime(dayStartShift) != localTime)
				{
					continue;
				}
			}
			var newActivity = getNewActivity();
			newActivity.SourceId = item.ItemId.Id;
			// Categories are joined with " & " here, so categories A and B give "(Category: A &
			// B)".
			newActivity.DisplayName = item.Subject + ((!string.IsNullOrEmpty(item.Location)) ? (" (" + item.Location + ")") : "") + ((item.Categories != null && item.Categories.Length > 0) ? (" (Category: " + string.Join(" & ", item.Categories) + ")") : "");
			newActivity.AdditionalData = item.Subject;
			newActivity.Group = group;
			if (!item.IsAllDayEvent)
			{
				newActivity.StartTime = (from > item.Start.ToLocalTime()) ? from : item.Start.ToLocalTime();
				newActivity.EndTime = (to < item.End.ToLocalTime()) ? to : item.End.ToLocalTime();
			}
			else
			{
				newActivity.StartTime = from;
				newActivity.IsActive = false;
				newActivity.EndTime = to;
			}
			list.Add(newActivity);
		}
		return list.ToArray();
	}
}
