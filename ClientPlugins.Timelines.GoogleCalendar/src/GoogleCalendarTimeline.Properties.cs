/*
 * Adds to GoogleCalendarTimeline a constructor that passes its arguments on to Timeline. It also
 * adds two settings kept in the timeline's Properties dictionary: a group colour and the ids of
 * the calendars to show.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar;

public partial class GoogleCalendarTimeline : Timeline
{
	public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
		: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
	{
	}

	public int GroupColor
	{
		get
		{
			return GetPropertyValueOrDefault<int>("GroupColor");
		}
		set
		{
			Properties["GroupColor"] = value;
		}
	}

	public string[] CalendarsToShow
	{
		get
		{
			return GetPropertyValueOrDefault<string[]>("GoogleSelectedCalendars");
		}
		set
		{
			Properties["GoogleSelectedCalendars"] = value;
		}
	}
}
