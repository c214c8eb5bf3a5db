// Stand-in for the calendar servers the timelines call, which can't be had here: the Google Calendar API (calendar
// list, events list), Microsoft Graph (calendarView) and Exchange Web Services (FindItem with a CalendarView).
// It answers from the calendars and events of a JSON file, for the token or login that file gives.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace CalendarServer;

public static class CalendarServer
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: CalendarServer <data.json> <url>");
            Environment.Exit(2);
        }
        Create(args[0], args[1]).Run();
    }

    public static WebApplication Create(string dataFile, string url)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile))!;
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        // Each calendar list entry in this stub has only id, summary and colorId, and there is no
        // paging, unlike the Google Calendar API, which gives more fields per calendar.
        app.MapGet("/calendar/v3/users/me/calendarList", (HttpContext context) =>
            !HasBearer(context, data["google"]) ? Results.Unauthorized() : Json(new JsonObject
            {
                ["items"] = new JsonArray(Calendars(data).Select(calendar => (JsonNode)new JsonObject
                {
                    ["id"] = calendar["id"]!.GetValue<string>(),
                    ["summary"] = calendar["summary"]?.GetValue<string>(),
                    ["colorId"] = calendar["colorId"]?.GetValue<string>()
                }).ToArray())
            }));

        // This stub ignores singleEvents, showDeleted and orderBy and always sorts by start. It
        // answers an unknown calendar id with an empty list, where Google answers 404.
        app.MapGet("/calendar/v3/calendars/{calendarId}/events", (HttpContext context, string calendarId) =>
        {
            if (!HasBearer(context, data["google"]))
                return Results.Unauthorized();
            var query = context.Request.Query;
            var events = Calendars(data).FirstOrDefault(calendar => calendar["id"]!.GetValue<string>() == calendarId)?["events"]?.AsArray() ?? [];
            var found = Overlapping(events, GoogleTime, Time(query["timeMin"]), Time(query["timeMax"]))
                .Take(int.TryParse(query["maxResults"], out var maxResults) ? maxResults : 250);
            return Json(new JsonObject { ["items"] = new JsonArray(found.Select(item => item!.DeepClone()).ToArray()) });
        });

        // All overlapping events come in one answer, unlike Microsoft Graph, which pages
        // calendarView results and gives an @odata.nextLink.
        app.MapGet("/v1.0/me/calendar/calendarView", (HttpContext context) =>
        {
            if (!HasBearer(context, data["graph"]))
                return Results.Unauthorized();
            var events = data["graph"]?["events"]?.AsArray() ?? [];
            var found = Overlapping(events, (item, field) => DateTimeOffset.Parse(item[field]!["dateTime"]!.GetValue<string>() + "Z"),
                Time(context.Request.Query["startDateTime"]), Time(context.Request.Query["endDateTime"]));
            return Json(new JsonObject { ["value"] = new JsonArray(found.Select(item => item!.DeepClone()).ToArray()) });
        });

        // Any FindItem gets every overlapping item with ResponseClass Success, whatever its
        // ItemShape or Traversal.
        app.MapPost("/EWS/Exchange.asmx", async (HttpContext context) =>
        {
            var ews = data["ews"];
            var login = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ews?["login"]}:{ews?["password"]}"));
            if (ews == null || context.Request.Headers.Authorization.ToString() != "Basic " + login)
                return Results.Unauthorized();
            var view = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Descendants(Messages + "CalendarView").Single();
            var items = Overlapping(ews["items"]?.AsArray() ?? [], (item, field) => DateTimeOffset.Parse(item[field]!.GetValue<string>()),
                DateTimeOffset.Parse(view.Attribute("StartDate")!.Value), DateTimeOffset.Parse(view.Attribute("EndDate")!.Value));
            var response = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Messages + "FindItemResponse", new XElement(Messages + "ResponseMessages",
                    new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                        new XElement(Messages + "ResponseCode", "NoError"),
                        new XElement(Messages + "RootFolder", new XElement(Types + "Items", items.Select(item => new XElement(Types + "CalendarItem",
                            new XElement(Types + "ItemId", new XAttribute("Id", item!["id"]!.GetValue<string>())),
                            new XElement(Types + "Subject", item["subject"]?.GetValue<string>()),
                            new XElement(Types + "Categories", (item["categories"]?.AsArray() ?? []).Select(category => new XElement(Types + "String", category!.GetValue<string>()))),
                            new XElement(Types + "Start", item["start"]!.GetValue<string>()),
                            new XElement(Types + "End", item["end"]!.GetValue<string>()),
                            new XElement(Types + "IsAllDayEvent", item["isAllDayEvent"]?.GetValue<bool>() == true ? "true" : "false"),
                            new XElement(Types + "Location", item["location"]?.GetValue<string>()))))))))));
            return Results.Text(response.ToString(), "text/xml");
        });

        return app;
    }

    static JsonNode[] Calendars(JsonNode data) => (data["google"]?["calendars"]?.AsArray() ?? []).ToArray()!;

    static bool HasBearer(HttpContext context, JsonNode service) =>
        service != null && context.Request.Headers.Authorization.ToString() == "Bearer " + service["token"];

    // Times in a query may have lost the '+' of their offset to a space.
    static DateTimeOffset Time(string text) => DateTimeOffset.Parse(text!.Replace(' ', '+'));

    static DateTimeOffset GoogleTime(JsonNode item, string field) =>
        item[field]!["dateTime"] is { } dateTime ? DateTimeOffset.Parse(dateTime.GetValue<string>()) : DateTimeOffset.Parse(item[field]!["date"]!.GetValue<string>() + "T00:00:00Z");

    static JsonNode[] Overlapping(JsonArray items, Func<JsonNode, string, DateTimeOffset> time, DateTimeOffset from, DateTimeOffset to) =>
        items.Where(item => time(item!, "start") < to && time(item!, "end") > from).OrderBy(item => time(item!, "start")).ToArray()!;

    static IResult Json(JsonObject body) => Results.Text(body.ToJsonString(), "application/json");
}
