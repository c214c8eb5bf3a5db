/*
 * Loads Office 365 calendar items for a day view in the background and reports one result per
 * timeline through a callback. BeginLoad queues a work item that connects the shared credentials
 * from each timeline. It then fetches the items for the requested local range for each timeline
 * and turns each kept item into an activity. A failed connection and a thrown exception both
 * report null for every timeline, and the exception is passed only in the second case.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Tags;
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalendarService;
		private readonly IPE iIpe;
		private readonly GlobalAppSettings globalAppSettings;

		public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE iIpe, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.credentials = credentials;
			this.office365CalendarService = office365CalendarService;
			this.iIpe = iIpe;
			this.globalAppSettings = globalAppSettings;
		}

		/// <summary>
		/// Returns at once; onLoadComplete is called from inside the queued delegate.
		/// </summary>
		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline,DayViewLoadResult>, Exception> onLoadComplete)
		{
			ThreadHelper.QueueUserWorkItem(delegate
			{
				try
				{
					foreach (ExchangeCalendarTimeline timeline in timelinesWithTimestamps.Keys)
					{
						credentials.ConnectFromTimeline(timeline);
					}
					// Connection is checked once, after every timeline has been connected; if it
					// fails, each timeline maps to null and no exception is passed.
					if (!credentials.IsConnected)
					{
						onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary((Timeline a) => a, (Timeline a) => (DayViewLoadResult)null), null);
						return;
					}
					var source = timelinesWithTimestamps.Keys.ToDictionary((Timeline timeline) => timeline, delegate(Timeline timeline)
					{
						ExchangeCalendarTimeline exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
						IEnumerable<Office365CalendarItem> calendarItems = office365CalendarService.GetCalendarItems(fromLocalTime, toLocalTime, exchangeCalendarTimeline).Result;
						Group group = timelineEntityFactory.Create<Group>(timeline);
						List<Activity> list = new List<Activity>();
						foreach (Office365CalendarItem item in calendarItems)
						{
							// All-day items are left out when ReportAllocated is set, and items
							// starting after toLocalTime are dropped; kept items have their times
							// converted from local to database time.
							if ((!exchangeCalendarTimeline.ReportAllocated || !item.IsAllDayEvent) && !(item.Start > toLocalTime))
							{
								Activity activity = timelineEntityFactory.Create<Activity>(timeline);
								activity.StartTime = TimeHelper.ConvertLocalToDb(item.Start);
								// A null item color leaves the activity's own color tag in place.
								if (item.ColorTag != null)
								{
									activity.ColorTag = item.ColorTag;
								}
								activity.EndTime = TimeHelper.ConvertLocalToDb(item.End);
								if (!item.IsTransparent)
								{
									activity.Description = item.Subject;
								}
								list.Add(activity);
							}
						}
						return new DayViewLoadResult(list.ToArray(), new Folder[0], null);
					});
					onLoadComplete(source, null);
				}
				catch (Exception ex)
				{
					// Any exception, including a failed cast of a timeline that is not an
					// ExchangeCalendarTimeline, is reported with null results for every timeline.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary((Timeline a) => a, (Timeline a) => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
