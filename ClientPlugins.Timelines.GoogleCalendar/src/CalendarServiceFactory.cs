/*
 * Builds a Google CalendarService that authorizes its requests with the given credential and sends
 * them to GOOGLE_CALENDAR_API_URL when set, else to the public endpoint.
 */
using System;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class CalendarServiceFactory
{
    public CalendarService Create(UserCredential credential) => new(new BaseClientService.Initializer
    {
        HttpClientInitializer = credential,
        ApplicationName = "GoogleCalendarTimeline",
        BaseUri = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_API_URL") ?? "https://www.googleapis.com/calendar/v3/"
    });
}
