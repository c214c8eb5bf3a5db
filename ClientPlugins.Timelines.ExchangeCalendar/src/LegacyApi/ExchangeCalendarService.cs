/*
 * Fetches calendar items from Exchange Web Services for a time window. GetCalendarItems builds a
 * SOAP FindItem request with a CalendarView over the calendar folder and posts it with Basic
 * authentication to EWS_URL, or to the Office 365 endpoint when that is not set. Each CalendarItem
 * element of the answer becomes a CalendarItemType. The call blocks until the HTTP answer arrives,
 * and a non-success status throws with the response body in the message.
 */
using Exchange365WS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

/// <summary>
/// The calendar of Exchange Web Services, reached with a login: a FindItem with a CalendarView.
/// </summary>
public static class ExchangeCalendarService
{
	/// <summary>
	/// Element lookups in the answer use these namespaces, so elements that sit in other namespaces
	/// are not found and yield no items.
	/// </summary>
	private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
	private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
	private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

	public static string EwsUrl => Environment.GetEnvironmentVariable("EWS_URL") ?? "https://outlook.office365.com/EWS/Exchange.asmx";

	public static IEnumerable<CalendarItemType> GetCalendarItems(string login, string password, DateTime from, DateTime to)
	{
		XElement request = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
			new XElement(Messages + "FindItem", new XAttribute("Traversal", "Shallow"),
				new XElement(Messages + "ItemShape", new XElement(Types + "BaseShape", "AllProperties")),
				new XElement(Messages + "CalendarView",
					new XAttribute("StartDate", XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc)),
					new XAttribute("EndDate", XmlConvert.ToString(to, XmlDateTimeSerializationMode.Utc))),
				new XElement(Messages + "ParentFolderIds", new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", "calendar"))))));

		using HttpClient client = new HttpClient();
		// The header value is the Base64 of login:password in UTF-8; for login a and password b
		// that is Basic YTpi.
		client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));
		HttpResponseMessage response = client.PostAsync(EwsUrl, new StringContent(request.ToString(), Encoding.UTF8, "text/xml")).Result;
		// The body is read before the status check so that the thrown message can carry the
		// server's error text.
		string content = response.Content.ReadAsStringAsync().Result;
		if (!response.IsSuccessStatusCode)
		{
			throw new Exception($"HTTP {response.StatusCode}, content: {content}");
		}

		// A missing Subject or Location gives null, a missing Categories gives a null array rather
		// than an empty one, and a missing IsAllDayEvent gives false. Start and End come back as
		// UTC times. ToList parses every item before the method returns.
		return XDocument.Parse(content).Descendants(Types + "CalendarItem").Select(item => new CalendarItemType
		{
			ItemId = new ItemIdType { Id = (string)item.Element(Types + "ItemId")?.Attribute("Id") },
			Subject = (string)item.Element(Types + "Subject"),
			Location = (string)item.Element(Types + "Location"),
			Categories = item.Element(Types + "Categories")?.Elements(Types + "String").Select(category => category.Value).ToArray(),
			Start = XmlConvert.ToDateTime((string)item.Element(Types + "Start"), XmlDateTimeSerializationMode.Utc),
			End = XmlConvert.ToDateTime((string)item.Element(Types + "End"), XmlDateTimeSerializationMode.Utc),
			IsAllDayEvent = (bool?)item.Element(Types + "IsAllDayEvent") ?? false
		}).ToList();
	}
}
