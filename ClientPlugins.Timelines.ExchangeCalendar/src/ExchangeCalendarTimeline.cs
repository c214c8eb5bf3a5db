/*
 * A Timeline whose extra settings live in the base Properties dictionary, each stored under a key
 * equal to the property name. Getters read through GetPropertyValueOrDefault, and setters
 * overwrite the entry. The importer reads Login and EncryptedPassword straight from the same
 * Properties store and checks AccessToken to choose its Office 365 path.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarTimeline : Timeline
{
	public int Color
	{
		get
		{
			return base.GetPropertyValueOrDefault<int>("Color");
		}
		set
		{
			base.Properties["Color"] = value;
		}
	}

	/// <summary>
	/// GetEvents takes the Office 365 path only when this is non-null and the login and password
	/// keys are absent.
	/// </summary>
	public string AccessToken
	{
		get
		{
			return base.GetPropertyValueOrDefault<string>("AccessToken");
		}
		set
		{
			base.Properties["AccessToken"] = value;
		}
	}

	public int[] SerializedTokenCache
	{
		get
		{
			return base.GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
		}
		set
		{
			base.Properties["SerializedTokenCache"] = value;
		}
	}

	public string ValidUntilUtc
	{
		get
		{
			return base.GetPropertyValueOrDefault<string>("ValidUntilUtc");
		}
		set
		{
			base.Properties["ValidUntilUtc"] = value;
		}
	}

	public string SerializedTokenCacheFormat
	{
		get
		{
			return base.GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
		}
		set
		{
			base.Properties["SerializedTokenCacheFormat"] = value;
		}
	}

	public string ExchangeCalendarId
	{
		get
		{
			return base.GetPropertyValueOrDefault<string>("ExchangeCalendarId");
		}
		set
		{
			base.Properties["ExchangeCalendarId"] = value;
		}
	}

	public bool ReportAllocated
	{
		get
		{
			return base.GetPropertyValueOrDefault<bool>("ReportAllocated");
		}
		set
		{
			base.Properties["ReportAllocated"] = value;
		}
	}

	public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
		: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
	{
	}
}
