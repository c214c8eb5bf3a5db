/*
 * Fetches the signed-in user's calendar events for a time range from the Microsoft Graph
 * calendarView endpoint, renewing the shared credentials first once they have expired. When a
 * renewal happens and a timeline is passed in, the credentials are written into that timeline's
 * options and the timeline is saved. The credentials object is shared with the authentication
 * object, so the access token is read only after any renewal has updated it.
 */
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;


namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Credentials _globCredentials;
        private readonly Office365Authentication _authentication;
        private readonly TimelinesMessageClient _timelinesMessageClient;

        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
        {
            _globCredentials = globCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
        }

        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // With a zero margin, renewal happens only once ValidUntilUtc is already past; a
            // larger span would renew tokens before they expire.
            var expiresWithin = TimeSpan.FromMinutes(0);
            if (_globCredentials.ValidUntilUtc < (DateTimeOffset.UtcNow.Add(expiresWithin)))
            {                
                // Without a serialized token cache a full authentication runs; otherwise the token
                // is refreshed silently.
                if (_globCredentials.SerializedTokenCache == null)
                    await _authentication.AuthenticateAsync().ConfigureAwait(false);
                else
                    await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);

                if (timeline != null) 
                    SaveToken(timeline);
            }

            // Built after the renewal step so the header carries the current token.
            var authHeader = new AuthenticationHeaderValue("Bearer", _globCredentials.AccessToken);
            using(var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = authHeader;
                client.DefaultRequestHeaders.Add("X-TimePort-Client", "ManicTime-5");
                var response = await client.GetAsync($"{Office365Constants.GraphApiUrl}me/calendar/calendarView?startDateTime={from:o}&endDateTime={to:o}").ConfigureAwait(false);           
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status throws with the response body included, so callers see
                    // the error text.
                    throw new Exception($"HTTP {response.StatusCode}, content: {content}");
                }

                // The events sit in the response's "value" array, which is what gets deserialized.
                return JsonConvert.DeserializeObject<Office365CalendarItem[]>(JToken.Parse(content)["value"].ToString(), JsonSettings.Default);
            }
        }

        private void SaveToken(ExchangeCalendarTimeline timeline)
        {
            _globCredentials.SaveToTimelineOptions(timeline);
            // Blocks on the save and copies the returned timestamp back onto the timeline.
            timeline.Timestamp = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
        }
    }
}
