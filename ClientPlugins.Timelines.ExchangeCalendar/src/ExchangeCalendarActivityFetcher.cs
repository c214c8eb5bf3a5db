/*
 * Turns Office 365 calendar items for a range of days into a stream of day groups and activities
 * for a timeline. Enumerate connects the shared credentials from the timeline. It then fetches the
 * items between the shifted start of startDate and the shifted start of the day after endDate, and
 * walks them in the order they are returned. A new group is opened when an item starts a day or
 * more after the current group, and the pending activity and group are yielded first. Items that
 * fall inside the current group's day become activities measured from the previous item's end.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Tags;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalendarService;
		private readonly IPE iIpe;
		private readonly GlobalAppSettings globalAppSettings;

		public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE iIpe, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.credentials = credentials;
			this.office365CalendarService = office365CalendarService;
			this.iIpe = iIpe;
			this.globalAppSettings = globalAppSettings;
		}

		/// <summary>
		/// Runs lazily as an iterator, so connecting and fetching happen only when the caller
		/// enumerates. The timeline must be an ExchangeCalendarTimeline or the cast throws, and
		/// nothing is yielded when the credentials fail to connect.
		/// </summary>
		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
		{
			ExchangeCalendarTimeline exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
			credentials.ConnectFromTimeline(exchangeCalendarTimeline);
			if (!credentials.IsConnected)
			{
				yield break;
			}
			DayStartShift dayStartShift = globalAppSettings.GetDayStartShift();
			TimeSpan dayStartTime = dayStartShift.timeOfDay;
			DateTime start = startDate.AsStartDateTime(dayStartTime);
			// Adding one to endDate ends the range at the shifted start of the following day, so
			// endDate itself is included; with startDate equal to endDate, exactly one day is
			// fetched.
			var end = (endDate + 1).AsStartDateTime(dayStartTime);
			// .Result blocks the iterator until the service call finishes, and the items are
			// copied into a list before the walk.
			var list = new List<Office365CalendarItem>(office365CalendarService.GetCalendarItems(start, end, exchangeCalendarTimeline).Result);
			// lastEnd holds the end of the last item that reached the bottom of the loop; items
			// skipped by continue leave it unchanged.
			DateTime lastEnd = DateTime.MinValue;
			Group group = null;
			Activity activity = null;
			foreach (Office365CalendarItem calendarItem in list)
			{
				DateTime itemStart = TimeHelper.ConvertLocalToDb(calendarItem.Start);
				double days = (calendarItem.End - calendarItem.Start).TotalDays;
				// The first item, or one starting a day or more after the current group's start,
				// opens a new group; for a group starting 06:00 Monday, an item at 06:00 Tuesday
				// opens one while an item at 23:00 Monday does not.
				if (group == null || itemStart >= group.StartTime.AddDays(1.0))
				{
					if (activity != null) yield return activity;
					if (group != null) yield return group;
					activity = null;
					group = timelineEntityFactory.Create<Group>(timeline);
					group.StartTime = Activity.IncludeShiftDelta(itemStart.Date, dayStartShift);
					group.First = true;
					group.ColorTag = Group.Colors.Pink.ToString();
					if (!calendarItem.IsTransparent)
					{
						group.Description = calendarItem.Subject;
					}
					// With ReportAllocated set, an all-day item becomes one activity that covers
					// its full duration from its start.
					if (exchangeCalendarTimeline.ReportAllocated && calendarItem.IsAllDayEvent)
					{
						activity = timelineEntityFactory.Create<Activity>(timeline);
						activity.StartTime = itemStart;
						activity.EndTime = itemStart.AddDays(days);
						if (!calendarItem.IsTransparent)
						{
							activity.Description = calendarItem.Subject;
						}
						// When plugin debugging is on, the activity's duration in minutes is
						// written twice into its words, under an active tag and an allocated tag.
						if (globalAppSettings.IsPluginDebuggingEnabled)
						{
							TagSet set = TagSet.FromWords(activity.Words);
							set.Add("deb:active_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
							set.Add("deb:alloc_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
							activity.Words = set.ToString();
						}
					}
				}
				else
				{
					// Items ending no later than the previous end are skipped and do not move
					// lastEnd; after an item ending at 11:00, one from 10:00 to 10:30 is dropped.
					if (!(calendarItem.End > lastEnd))
					{
						continue;
					}
					// An item ending within the group's day yields the prior activity and starts a
					// new one from the previous item's end to this item's end; after an item
					// ending at 10:00, one from 10:30 to 11:00 gives 10:00 to 11:00.
					if (calendarItem.End <= group.StartTime.AddDays(1.0))
					{
						if (activity != null) yield return activity;
						activity = timelineEntityFactory.Create<Activity>(timeline);
						activity.StartTime = lastEnd;
						activity.EndTime = calendarItem.End;
						if (!calendarItem.IsTransparent)
						{
							activity.Description = calendarItem.Subject;
						}
						if (globalAppSettings.IsPluginDebuggingEnabled)
						{
							TagSet set = TagSet.FromWords(activity.Words);
							set.Add("deb:active_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
							set.Add("deb:alloc_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
							activity.Words = set.ToString();
						}
					}
					if (!(itemStart < group.StartTime.AddDays(1.0)))
					{
						continue;
					}
					// A second group dated to this item's day replaces the current group only when
					// the item runs past that day's end; otherwise it is discarded.
					Group nextGroup = timelineEntityFactory.Create<Group>(timeline);
					nextGroup.StartTime = Activity.IncludeShiftDelta(itemStart.Date, dayStartShift);
					nextGroup.ColorTag = Group.Colors.Pink.ToString();
					if (!calendarItem.IsTransparent)
					{
						nextGroup.Description = calendarItem.Subject;
					}
					if (calendarItem.End > nextGroup.StartTime.AddDays(1.0))
					{
						yield return group;
						group = nextGroup;
						// For an allocated all-day item that spills over, the activity starts one
						// day after the new group's start and runs to the item's end.
						if (exchangeCalendarTimeline.ReportAllocated && calendarItem.IsAllDayEvent)
						{
							activity = timelineEntityFactory.Create<Activity>(timeline);
							activity.StartTime = nextGroup.StartTime.AddDays(1.0);
							activity.EndTime = itemStart.AddDays(days);
							if (!calendarItem.IsTransparent)
							{
								activity.Description = calendarItem.Subject;
							}
							if (globalAppSettings.IsPluginDebuggingEnabled)
							{
								TagSet set = TagSet.FromWords(activity.Words);
								set.Add("deb:active_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
								set.Add("deb:alloc_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
								activity.Words = set.ToString();
							}
						}
					}
				}
				lastEnd = calendarItem.End;
			}
			// The activity and group still pending after the last item are yielded here, activity
			// first.
			if (activity != null) yield return activity;
			if (group != null) yield return group;
		}
	}
}
