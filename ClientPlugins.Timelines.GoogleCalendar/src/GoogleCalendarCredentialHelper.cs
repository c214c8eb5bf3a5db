/*
 * Loads the stored Google OAuth token for a timeline key and wraps it in a UserCredential. The
 * client id and secret come from environment variables, and tokens are kept in a file store under
 * TokenFolder.
 */
using System;
using System.Threading;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
///     The sign-in's client and the token store, where each timeline's token is kept under its key.
/// </summary>
public static class GoogleCalendarCredentialHelper
{
    internal static readonly string[] Scopes = [CalendarService.Scope.CalendarReadonly];

    internal static string TokenFolder { get; set; }

    internal static ClientSecrets ClientSecrets => new()
    {
        ClientId = Environment.GetEnvironmentVariable("GOOGLE_CLIENT_ID") ?? "",
        ClientSecret = Environment.GetEnvironmentVariable("GOOGLE_CLIENT_SECRET") ?? ""
    };

    /// <summary>
    /// Each access builds a new store over TokenFolder. GoogleCalendarService's constructor sets
    /// that folder, so the constructor must run first.
    /// </summary>
    internal static IDataStore DataStore => new FileDataStore(TokenFolder, true);

    public static UserCredential GetUserCredentials(string timelineKey)
    {
        var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
        {
            ClientSecrets = ClientSecrets,
            Scopes = Scopes,
            DataStore = DataStore
        });
        var token = flow.LoadTokenAsync(timelineKey, CancellationToken.None).Result;
        // Gives null when no token is stored for the key; this method never starts a sign-in.
        return token == null ? null : new UserCredential(flow, timelineKey, token);
    }
}
