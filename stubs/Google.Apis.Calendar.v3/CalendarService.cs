// Stand-in for Google.Apis.Calendar.v3, which no package registry here serves: the calendar list and events list
// requests that the Google Calendar plug-in makes, built on Google.Apis' own service and request classes.
using System;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => Array.Empty<string>();
    }

    /// <summary>
    /// Unlike the library's base request for this service, this one declares and registers none of
    /// the standard query parameters such as fields, key, prettyPrint or quotaUser, so a request
    /// built on it carries only the parameters its own class adds.
    /// </summary>
    public abstract class CalendarBaseServiceRequest<TResponse>(IClientService service) : ClientServiceRequest<TResponse>(service)
    {
        public override string HttpMethod => "GET";

        protected void AddParameter(string name, string type) =>
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
    }

    public class CalendarListResource(IClientService service)
    {
        public ListRequest List() => new ListRequest(service);

        /// <summary>
        /// The library's calendar list request also accepts query parameters such as maxResults,
        /// pageToken and showHidden; this stub registers none of them.
        /// </summary>
        public class ListRequest : CalendarBaseServiceRequest<Data.CalendarList>
        {
            public ListRequest(IClientService service) : base(service) => InitParameters();

            public override string MethodName => "list";
            public override string RestPath => "users/me/calendarList";
        }
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            /// <summary>
            /// The library's enum also has Updated; this stub offers StartTime only.
            /// </summary>
            public enum OrderByEnum
            {
                [StringValue("startTime")] StartTime
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public virtual string CalendarId { get; private set; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public virtual DateTime? TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public virtual DateTime? TimeMax { get; set; }

            [RequestParameter("showDeleted", RequestParameterType.Query)]
            public virtual bool? ShowDeleted { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public virtual bool? SingleEvents { get; set; }

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual int? MaxResults { get; set; }

            [RequestParameter("orderBy", RequestParameterType.Query)]
            public virtual OrderByEnum? OrderBy { get; set; }

            public override string MethodName => "list";
            public override string RestPath => "calendars/{calendarId}/events";

            /// <summary>
            /// The library's events list request also registers many more query parameters, among
            /// them pageToken, q, timeZone and updatedMin; this stub registers only calendarId and
            /// these six.
            /// </summary>
            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("calendarId", "path");
                foreach (var name in new[] { "timeMin", "timeMax", "showDeleted", "singleEvents", "maxResults", "orderBy" })
                    AddParameter(name, "query");
            }
        }
    }
}
