/*
 * Defines the Google Calendar timeline with a login. It holds the plugin key and the account and
 * refresh token settings, and it gives the account as Name. RevokeAccess revokes the token stored
 * for this timeline's key.
 */
using Finkit.ManicTime.Plugins.Timelines;
using Microsoft.Extensions.DependencyInjection;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;
using Finkit.ManicTime.Client.Plugins;
using System.Threading;
using Finkit.ManicTime.Shared;
using System.ComponentModel;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarTimeline : Timeline, ITimelineWithLogin
    {
        /// <summary>
        /// Hides the base PluginKey, so code that names Timeline.PluginKey still gets the base
        /// value.
        /// </summary>
        public new const string PluginKey = GoogleCalendarLoaderPlugin.TimelineTypeName;

        public GoogleCalendarTimeline(ITimelineServices timelineServices) : base(timelineServices)
        {
        }

        [Description("ManicTimeGoogleCalendarPluginAccount")]
        [DefaultValue("")]
        public string Account { get; set; }

        [Description("ManicTimeGoogleCalendarPluginRefreshToken")]
        [DefaultValue("")]
        public string RefreshToken { get; set; }

        public string Name
        {
            get { return Account; }
        }

        public void RevokeAccess()
        {
            var credential = GoogleCalendarCredentialHelper.GetUserCredentials(TimelineKey);
            // The returned task is not awaited, so RevokeAccess returns before the revocation
            // completes, and any failure of it is not seen here.
            credential.RevokeTokenAsync(CancellationToken.None);
        }
    }
}
