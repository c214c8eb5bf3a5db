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
		private readonly Office365CalendarService office365CalenderService;
		private readonly IPE iIpe;
		private readonly GlobalAppSettings globalAppSettings;

		public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.credentials = credentials;
			this.office365CalenderService = office365CalenderService;
			this.iIpe = iIpe;
			this.globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
		{
			ExchangeCalendarTimeline exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
			credentials.ConnectFromTimeline(exchangeCalendarTimeline);
			if (!credentials.IsConnected)
			{
				yield break;
			}
			DayStartShift dayStartShift = globalAppSettings.GetDayStartShift();
			TimeSpan item = dayStartShift.timeOfDay;
			DateTime value = startDate.AsStartDateTime(item);
			var end = (endDate + 1).AsStartDateTime(item);
			var list = new List<Office365CalendarItem>(office365CalenderService.GetCalendarItems(value, end, exchangeCalendarTimeline).Result);
			DateTime t = DateTime.MinValue;
			Group group = null;
			Activity activity = null;
			foreach (Office365CalendarItem item2 in list)
			{
				DateTime dateTime = TimeHelper.ConvertLocalToDb(item2.Start);
				double num = (item2.End - item2.Start).TotalDays;
				if (group == null || dateTime >= group.StartTime.AddDays(1.0))
				{
					if (activity != null) yield return activity;
					if (group != null) yield return group;
					activity = null;
					group = timelineEntityFactory.Create<Group>(timeline);
					group.StartTime = Activity.IncludeShiftDelta(dateTime.Date, dayStartShift);
					group.First = true;
					group.ColorTag = Group.Colors.Pink.ToString();
					if (!item2.IsTransparent)
					{
						group.Description = item2.Subject;
					}
					if (exchangeCalendarTimeline.ReportAllocated && item2.IsAllDayEvent)
					{
						activity = timelineEntityFactory.Create<Activity>(timeline);
						activity.StartTime = dateTime;
						activity.EndTime = dateTime.AddDays(num);
						if (!item2.IsTransparent)
						{
							activity.Description = item2.Subject;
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
				else
				{
					if (!(item2.End > t))
					{
						continue;
					}
					if (item2.End <= group.StartTime.AddDays(1.0))
					{
						if (activity != null) yield return activity;
						activity = timelineEntityFactory.Create<Activity>(timeline);
						activity.StartTime = t;
						activity.EndTime = item2.End;
						if (!item2.IsTransparent)
						{
							activity.Description = item2.Subject;
						}
						if (globalAppSettings.IsPluginDebuggingEnabled)
						{
							TagSet set2 = TagSet.FromWords(activity.Words);
							set2.Add("deb:active_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
							set2.Add("deb:alloc_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
							activity.Words = set2.ToString();
						}
					}
					if (!(dateTime < group.StartTime.AddDays(1.0)))
					{
						continue;
					}
					Group group2 = timelineEntityFactory.Create<Group>(timeline);
					group2.StartTime = Activity.IncludeShiftDelta(dateTime.Date, dayStartShift);
					group2.ColorTag = Group.Colors.Pink.ToString();
					if (!item2.IsTransparent)
					{
						group2.Description = item2.Subject;
					}
					if (item2.End > group2.StartTime.AddDays(1.0))
					{
						yield return group;
						group = group2;
						if (exchangeCalendarTimeline.ReportAllocated && item2.IsAllDayEvent)
						{
							activity = timelineEntityFactory.Create<Activity>(timeline);
							activity.StartTime = group2.StartTime.AddDays(1.0);
							activity.EndTime = dateTime.AddDays(num);
							if (!item2.IsTransparent)
							{
								activity.Description = item2.Subject;
							}
							if (globalAppSettings.IsPluginDebuggingEnabled)
							{
								TagSet set3 = TagSet.FromWords(activity.Words);
								set3.Add("deb:active_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
								set3.Add("deb:alloc_duration:" + (activity.EndTime - activity.StartTime).TotalMinutes);
								activity.Words = set3.ToString();
							}
						}
					}
				}
				t = item2.End;
			}
			if (activity != null) yield return activity;
			if (group != null) yield return group;
		}
	}
}
