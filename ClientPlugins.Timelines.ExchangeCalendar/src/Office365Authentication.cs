/*
 * Signs a user in to Office 365 with MSAL and keeps the resulting token cache so later refreshes
 * can skip the prompt. A silent refresh first loads the cache bytes saved in the shared
 * credentials and asks MSAL for a token for the first cached account. If MSAL demands user
 * interaction, or the caller asks for it, it falls back to interactive sign-in. Cache callbacks
 * copy MSAL's serialized cache into a field that both paths share, and each successful token is
 * written back to the credentials object with its cache bytes and format tag.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        /// <summary>
        /// Tag saved next to the cache bytes; it matches because AfterCacheAccess always serializes
        /// with SerializeMsalV3.
        /// </summary>
        const string MsalFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            // No BeforeAccess hook is set here, so interactive sign-in starts from an empty cache,
            // and AfterAccess captures the new cache before SetGlobalCredentials stores it.
            var publicClient = PublicClientApplicationBuilder.Create(Constants.ApplicationId)
                .WithRedirectUri(Constants.RedirectUri)
                .Build();
            publicClient.UserTokenCache.SetAfterAccess(AfterCacheAccess);
            var authenticationResult = await publicClient.AcquireTokenInteractive(new[] { Office365Constants.Scopes })
                .ExecuteAsync();
            _globalCredentials.SetGlobalCredentials(
                authenticationResult,
                _serializedTokenCache,
                MsalFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Initialize from previous state which was saved to timeline options. We don't have a cache before this state.
                _serializedTokenCache = _globalCredentials.SerializedTokenCache;
                // When true, the silent attempt is skipped entirely.
                if (shouldAuthenticate)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                    return;
                }

                var publicClient = PublicClientApplicationBuilder.Create(Constants.ApplicationId)
                    .WithRedirectUri(Constants.RedirectUri)
                    .Build();
                // BeforeAccess must be set before GetAccountsAsync so the accounts come from the
                // loaded cache; AfterAccess is set afterwards, so only the token request can
                // replace the bytes.
                publicClient.UserTokenCache.SetBeforeAccess(BeforeCacheAccess);
                var accounts = await publicClient.GetAccountsAsync().ConfigureAwait(false);
                publicClient.UserTokenCache.SetAfterAccess(AfterCacheAccess);
                // With no cached account, FirstOrDefault gives null and MSAL throws
                // MsalUiRequiredException, which leads to interactive sign-in.
                var authenticationResult =
                    await publicClient.AcquireTokenSilent(new[] { Office365Constants.Scopes }, accounts.FirstOrDefault())
                        .ExecuteAsync();
                _globalCredentials.SetGlobalCredentials(authenticationResult,
                    _serializedTokenCache,
                    MsalFormat);
            }
            catch (MsalUiRequiredException)
            {
                await AuthenticateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                // Other failures are logged and rethrown with the original stack.
                throw;
            }
        }

        void AfterCacheAccess(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                // If nothing changed, the field keeps the bytes loaded from the credentials, so
                // the previous cache is stored again unchanged.
                _serializedTokenCache = args.TokenCache.SerializeMsalV3();
            }
        }

        void BeforeCacheAccess(TokenCacheNotificationArgs args)
        {
            if (_serializedTokenCache != null)
            {
                try
                {
                    // MsalV3 is tried first, then ADAL; if both fail, the errors are only logged,
                    // the cache stays empty, and the silent path ends in interactive sign-in.
                    args.TokenCache.DeserializeMsalV3(_serializedTokenCache);
                }
                // Caches may be different format (ADAL for example).
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Try to deserialize in old format for this plugin (ADAL format of cache)
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(_serializedTokenCache);    
                    } catch (Exception ex2) {
                        ApplicationLog.WriteError(ex2);
                    }
                }
            }
        }

        // Important to have it scoped on a class, so it will be shared between <see cref="RefreshTokenSilentlyAsync"/> and <see cref="AuthenticateAsync"/> calls
        byte[] _serializedTokenCache;

        /// <summary>
        /// Shared credentials object, read at the start of each refresh and overwritten after each
        /// successful token.
        /// </summary>
        readonly Office365Credentials _globalCredentials;
    }
}
