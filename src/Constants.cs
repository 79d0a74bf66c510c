/*
 * Compile-time settings shared across the app: the base address and credentials for the remote
 * service, cache timing, HTML and CSS fragments for pages shown in web views, and the service
 * method names with matching progress labels. WebService joins WebserviceUrl with one of the
 * method names to form its request address and adds the two credentials as query values, while the
 * Nice strings become the labels it logs. The page fragments are meant to be combined: webStyles,
 * a colour, then webStylesEnd form the head that webTemplateFormatString wraps around the body
 * HTML.
 */
namespace AroundMe
{
	public class Constants
	{
		#region constants		
		//Web Service URLS
		public const string WebserviceUrl = "http://webservices.example/V4/AppsWebservices.asmx/";
		public const bool HomeSliders = true;
		//Web services login deta
		public const string WebserviceUsername = "YOUR_WEBSERVICE_USERNAME";
		/// <summary>
		/// WebService puts this and the username into the query string of every request it builds,
		/// as the Client2 and Client1 values.
		/// </summary>
		public const string WebservicePassword = "YOUR_WEBSERVICE_PASSWORD";
		public const string AppName = "My Region";
		public const string WebserviceVersion = "1";
		/// <summary>
		/// 1440 minutes is 24 hours; both ages here are counted in minutes.
		/// </summary>
		public const int maxCacheAge = 1440; //in minutes
		public const int webServiceUpdateOffsetByMinutes = 1440; //in minutes
		/// <summary>
		/// The string stops inside an h3 rule right after the hash sign, so a caller must append
		/// hex colour digits and then webStylesEnd to close that rule and the style element.
		/// </summary>
		public const string webStyles ="<style>" +
			"body {" +
			"padding: 0; " +
			"margin: 5px; " +
			"font-family: helvetica; " +
			"font-size: 0.75em;" +
			"} " +
			"h1, h2, h3, p {" +
			"display: block; " +
			"padding: 0; " +
			"margin: 0 0 0.5em 0;" +
			"} " +
			"h1 {" +
			"font-size: 1.5em" +
			"} " +
			"h2 {" +
			"padding: 5px; " +
			"margin: 0.5em -5px 0.5em -5px; " +
			"font-size: 1em; " +
			"background: #999 ; " +
			"color: #fff;" +
			"} " +
			"table {" +
				"border-collapse:separate;" +
			"} " +
			"td {" +
				"font-size: 0.75em;" +
			"} " +
			"h3 {" +
				"font-size: 1em; " +
				"font-weight: bold;" +
			"} " +
			"td {" +
				"font-weight: bold; " +
				"vertical-align: top; " +
				"border-bottom: 2px solid #eee;" +
			"} " +
			"td+td {" +
				"font-weight: normal;" +
			"} " +
			"ul {" +
				"padding: 0 0 0 15px; " +
				"margin: 0px;" +
			"} " +
			"td ul{" +
			"list-style: none;" +
			"} " +
				"h3 {" +
			"color: #";
		
		public const string webStylesEnd = ";}</style>";

		public const SearchResultsMode DefaultSearchMode = SearchResultsMode.Map;
		/// <summary>
		/// Placeholder 0 takes the head content, such as the assembled style block, and placeholder
		/// 1 the body HTML, which lands inside the heightWrapper div.
		/// </summary>
		public const string webTemplateFormatString = "<html><head>{0}</head><body><div id=\"heightWrapper\">{1}</div></body></html>";
		
		/// <summary>
		/// Expects eight arguments in order: entry, area and town counts, then the thumbnail count
		/// and its cached figure, the detail image count and its cached figure, and the last update
		/// check.
		/// </summary>
		public const string appStatsHtmlFormatString = "<h2>App statistics</h2>" +
			"<table>" +
			"<tr><td>Entries:</td><td>{0}</td></tr>" +
			"<tr><td>Areas:</td><td>{1}</td></tr>" +
			"<tr><td>Towns:</td><td>{2}</td></tr>" +
			"<tr><td>Thumbnail images (cached):</td><td>{3} ({4})</td></tr>" +
			"<tr><td>Detail images (cached):</td><td>{5} ({6})</td></tr>" +
			"<tr><td>Last update check:</td><td>{7}</td></tr>" +
				"</table>";

		#endregion
		
		#region webservice constants
		/// <summary>
		/// Each name is appended to WebserviceUrl to form the address a WebService requests.
		/// </summary>
		public const string webServiceEntryIds = "dmsXiPhoneGetEntryIds";
		public const string webServiceAppConfig = "dmsXiPhoneGetAppConfig";
		public const string webServiceAreas = "dmsXiPhoneGetAreas";
		public const string webServiceTowns = "dmsXiPhoneGetTowns";
		public const string webServiceFilters = "dmsXiPhoneGetFilters";
		public const string webServiceHomeSliders = "dmsXiPhoneGetHomeSliders";
		public const string webServiceEntries = "dmsXiPhoneGetEntries";
		public const string webServiceFilterSubs = "dmsXiPhoneGetFilterSubs";
		public const string webServiceEntryFilterSubs = "dmsXiPhoneGetEntryFilterSubs";
		public const string webServiceAreaEntries = "dmsXiPhoneGetAreaEntries";
		public const string webServiceEntryImages = "dmsXiPhoneGetEntryImages";
		public const string webServiceDeletedEntryIds = "dmsXiPhoneGetDeletedEntries";
		public const string webServiceEventsIds = "dmsXiPhoneGetEventIds";
		public const string webServiceEvents = "dmsXiPhoneGetEvents";
		public const string webServiceEventsDates = "dmsXiPhoneGetEventDates";
		public const string webServiceEventsFilterSubs = "dmsXiPhoneGetEventFilterSubs";
		public const string webServiceEventsToDelete = "dmsXiPhoneGetDeletedEvents";
		public const string webServiceEventDetail = "dmsXiPhoneGetEventDetails";
		
		//Web services Nice names
		public const string webServiceEntryIdsNice = "Getting entry dates";
		/// <summary>
		/// Labels pair with the method names above by stem, for example webServiceAreas with
		/// webServiceAreasNice; WebService keeps one as NiceName for its log lines.
		/// </summary>
		public const string webServiceAppConfigNice = "Getting configuration";
		public const string webServiceAreasNice = "Getting areas";
		public const string webServiceTownsNice = "Getting towns";
		public const string webServiceFiltersNice = "Getting filters";
		public const string webServiceHomeSlidersNice = "Getting home items";
		public const string webServiceEntriesNice = "Getting entries";
		public const string webServiceFilterSubsNice = "Getting sub filters";
		public const string webServiceEntryFilterSubsNice = "Getting entry filters";
		public const string webServiceAreaEntriesNice = "Getting area entries";
		public const string webServiceEntryImagesNice = "Getting images";
		public const string webServiceDeletedEntryIdsNice = "Getting expired entries";
		public const string webServiceEventsIdsNice = "Getting new events";
		public const string webServiceEventsNice = "Getting new event details";
		public const string webServiceEventsDatesNice = "Getting new event dates";
		public const string webServiceEventsFilterSubsNice = "Getting new event sub filters";
		public const string webServiceEventsToDeleteNice = "Getting expired events";
		public const string webServiceEventDetailNice = "Getting event details";
		#endregion

}
}
