/*
 * Holds the Graph scope for reading calendars and the Graph base URL, which GRAPH_API_URL can
 * override.
 */
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class Office365Constants
{
	public const string Scopes = "https://graph.microsoft.com/Calendars.Read";

	public static string GraphApiUrl => Environment.GetEnvironmentVariable("GRAPH_API_URL") ?? "https://graph.microsoft.com/v1.0/";
}
