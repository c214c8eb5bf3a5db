using System;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Holder for credentials required to fetch OFFICE365 data.
    /// </summary>
    public class Office365Credentials
    {
        /// <summary>
        /// Validity period of the <see cref="AccessToken"/> and <see cref="SerializedTokenCache"/>.
        /// </summary>
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        internal string AccessToken { get; private set; }

        internal string Email { get; private set; }

        public bool IsConnected => !string.IsNullOrEmpty(AccessToken);

        // Required to temporarily store the token cache (including access token).
        internal byte[] SerializedTokenCache { get; private set; }

        /// <summary>
        /// Used format of the <see cref="SerializedTokenCache"/>. 
        /// </summary>
        internal string SerializedTokenCacheFormat { get; private set; }

        /// <summary>
        /// Constructs credentials from the given values.
        /// </summary>
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            ValidUntilUtc = validUntilUtc;
            AccessToken = accessToken;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
        }

        public Office365Credentials()
        {
            // Meant to be empty and will be initialized from authentication result
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            SerializedTokenCache = serializedTokenCache;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
            Email = authResult.Account.Username;
        }

        /// <summary>
        /// Sets credentials from <see cref="ExchangeCalendarTimeline"/>.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                ValidUntilUtc = DateTimeOffset.MinValue;
            }
            AccessToken = timeline.AccessToken;
            SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }

        /// <summary>
        /// Takes the credentials from a timeline that holds a saved token, unless already connected.
        /// </summary>
        public void ConnectFromTimeline(ExchangeCalendarTimeline timeline)
        {
            if (!IsConnected && timeline.AccessToken != null)
                SetGlobalCredentialsFromTimelineOptions(timeline);
        }

        /// <summary>
        /// Stores the credentials in <see cref="ExchangeCalendarTimeline"/>, as <see cref="SetGlobalCredentialsFromTimelineOptions"/> reads them.
        /// </summary>
        internal void SaveToTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(ValidUntilUtc);
            timeline.SerializedTokenCache = SerializedTokenCache.Select(c => (int)c).ToArray();
            timeline.SerializedTokenCacheFormat = SerializedTokenCacheFormat;
        }
    }
}
