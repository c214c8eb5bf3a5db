using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class Constants
{
	/// <summary>
	/// The client id of the app registration that signs in.
	/// </summary>
	public static string ApplicationId => Environment.GetEnvironmentVariable("OFFICE365_CLIENT_ID") ?? "";

	public const string RedirectUri = "http://localhost";
}
