using System.Globalization;
using Xunit;

namespace AroundMe.Tests
{
	public class EventsJobsTests
	{
		/// <summary>
		/// A date this many days from today in the current culture's short date form, as the list's
		/// date headings are expected to read.
		/// </summary>
		static string Day (int days) => DateTime.Today.AddDays (days).ToShortDateString ();

		// The screens printed after opening the E slide with the given commands.
		static string[] Events (params string[] commands)
		{
			using var ws = new WebServiceRun ();
			// The first wait lets the start-up update finish before slide 6 (counted from 0) is
			// clicked; the second lets the events load.
			var all = new[] { "wait", "item gHomeSliders 6", "wait" }.Concat (commands).ToArray ();
			return WebServiceRun.Screens (WebServiceRun.Device (ws, WebServiceRun.NewDataFolder (), all));
		}

		[Fact]
		public void EventsListShowsTheRangeFromTodayRefiltersKeepsFavouritesAndAddsToCalendar ()
		{
			DateTime d1 = DateTime.Today.AddDays (1);
			var s = Events ("screen", "tap EventsList_rowAddCalenderButton 1",
				"tap EventsList_rowEntryImageFavourite 0", "tap btnFavourites", "screen", "tap btnFavourites",
				"tap btnDate", $"date {d1.Year} {d1.Month} {d1.Day}", "select ddWithin 2", "screen",
				"select ddWithin 0", "screen");
			// s[0] also carries the INTENT line from the add-to-calendar tap, since no screen was
			// printed in between.
			string list = s [0];
			Assert.StartsWith ("EventsScreen", list);
			Assert.Contains ("rows=4", list);
			// Splitting on a string gives one more part than it has matches, so 2 means the day-8
			// heading appears exactly once.
			Assert.Equal (2, list.Split (Day (8)).Length);
			int jazz = list.IndexOf ("\"Jazz Night\""), fair = list.IndexOf ("\"Harvest Fair\"");
			// Rows run by date: day 1, Jazz Night, day 3, Harvest Fair, day 8, then Jazz Night
			// again after it.
			Assert.True (list.IndexOf (Day (1)) < jazz && jazz < list.IndexOf (Day (3)) && list.IndexOf (Day (3)) < fair
				&& fair < list.IndexOf (Day (8)) && list.LastIndexOf ("\"Jazz Night\"") > list.IndexOf (Day (8)), list);
			Assert.Contains ("\"Alpha Inn\"", list);
			Assert.Contains ("\"Charlie Farm\"", list);
			Assert.Contains ("Live jazz in the bar", list);
			Assert.DoesNotContain ("Winter Lights", list);
			Assert.Matches ("INTENT: action=android.intent.action.EDIT .*type=vnd.android.cursor.item/event .*description=Stalls and tractor rides.*title=Harvest Fair", list);

			Assert.Contains ("rows=2", s [1]);
			Assert.DoesNotContain ("Harvest Fair", s [1]);

			// The date command takes a 1-based month; the button then shows the day and the
			// invariant-culture month name.
			Assert.Contains ($"btnDate Button \"{d1.Day} {d1.ToString ("MMMM", CultureInfo.InvariantCulture)}\"", s [2]);
			Assert.Contains ("rows=2", s [2]);
			Assert.Contains ("Harvest Fair", s [2]);
			Assert.Contains ("rows=1", s [3]);
			Assert.Contains ("Jazz Night", s [3]);
		}

		[Fact]
		public void EventDetailShowsSectionsActsOnTheVenueStarsAndGoesBack ()
		{
			// The five taps after the first screen each print an INTENT line, and all of them fall
			// into s[0]. Book Now opens the venue, back returns to the event, and btnBackto
			// returns to the list.
			var s = Events ("item eventsList 0", "wait", "screen", "tap btnWebsiteGo", "tap btnPhone", "tap btnWebsite",
				"tap btnShare", "tap btnAddToCal", "tap imgEntryFavourite", "screen", "tap btnBookNow", "wait", "screen",
				"back", "tap btnBackto", "screen", "item eventsList 1", "wait", "screen");
			Assert.StartsWith ("EventsDetail", s [0]);
			Assert.Contains ("webView1 WebView \"Jazz Night\\nAbout\\nLive jazz\\nFree entry\"", s [0]);
			Assert.Contains ("INTENT: action=android.intent.action.VIEW data=http://www.alphainn.example ", s [0]);
			Assert.Contains ("INTENT: action=android.intent.action.DIAL data=tel:01234 567890 ", s [0]);
			Assert.Contains ("data=mailto:?subject=Alpha%20Inn%20looks%20like%20a%20good%20place%20to%20stay&body=", s [0]);
			Assert.Contains ("data=http://maps.google.com/?daddr=51.505,-0.125 ", s [0]);
			Assert.Matches ("INTENT: action=android.intent.action.EDIT .*title=Jazz Night", s [0]);
			Assert.Contains ("imgEntryFavourite ImageView image=drawable/favourite_star_full", s [1]);
			Assert.StartsWith ("ItemDetail", s [2]);
			Assert.Contains ("txtBarHeading TextView \"Alpha Inn\"", s [2]);
			Assert.StartsWith ("EventsScreen", s [3]);
			// The newline right after the icon name rules out any longer drawable name, such as
			// icon_Favourites_Empty.
			Assert.Contains ("image=drawable/icon_Favourites\n", s [3]);
			Assert.Contains ("webView1 WebView \"Harvest Fair\"", s [4]);
			Assert.Contains ("btnPhone ImageButton [disabled]", s [4]);
		}

		[Fact]
		public void EventSearchNarrowsByAreaAndCategoryAndRefreshUnticksAll ()
		{
			// Runs three searches: by area 1, by the third category row, and a refresh that clears
			// every tick before rows 0 and 2 are ticked and searched again.
			var s = Events ("tap btnListSearchMany", "wait", "tap btnSrchArea", "select sAreaSelector 1", "tap btnGo", "wait", "screen",
				"tap btnListSearchMany", "wait", "tap btnSrchAll", "tap llSFI 2", "tap btnGo", "wait", "screen",
				"tap btnListSearchMany", "wait", "tap btnRefresh", "wait", "screen", "tap llSFI 0", "tap llSFI 2", "screen", "tap btnGo", "wait", "screen");
			Assert.Contains ("rows=2", s [0]);
			Assert.Contains ("Harvest Fair", s [0]);
			Assert.Contains ("rows=2", s [1]);
			Assert.DoesNotContain ("Jazz Night", s [1]);
			Assert.StartsWith ("SearchEvents", s [2]);
			Assert.DoesNotContain ("ivFilterSelect", s [2]);
			Assert.Equal (3, s [3].Split ("ivFilterSelect").Length);
			Assert.DoesNotMatch ("\"Inns\"\n *ivFilterSelect", s [3]);
			Assert.Contains ("rows=0", s [4]);
		}

		[Fact]
		public void EventVenuesMapHasAPinPerDateWhoseCalloutOpensTheVenueAndMaximizeGoesBack ()
		{
			// Map items are indexed per overlay; "maptap srLocationMap 0 1" picks the second pin,
			// and tapping the callout layout opens that venue.
			var s = Events ("tap btnListVenues", "wait", "screen", "maptap srLocationMap 0 1", "tap rlSearchLocationMap", "wait", "screen",
				"back", "wait", "maptap srLocationMap 0 3", "tap rlSearchLocationMap", "wait", "screen", "back", "wait",
				"tap btnMaximize", "wait", "screen", "tap EventsList_rowEntryImageFavourite 0", "tap btnFavourites", "tap btnListVenues", "wait", "screen",
				"tap btnShowFavourites", "wait", "screen");
			Assert.Matches ("item 0 \"Alpha Inn \".*\n.*item 1 \"Charlie Farm \".*\n.*item 2 \"Charlie Farm \".*\n.*item 3 \"Alpha Inn \"", s [0]);
			Assert.Contains ("txtBarHeading TextView \"Charlie Farm\"", s [1]);
			Assert.Contains ("txtBarHeading TextView \"Alpha Inn\"", s [2]);
			Assert.StartsWith ("EventsScreen", s [3]);
			Assert.Contains ("rows=4", s [3]);
			// After Alpha Inn is starred and favourites are filtered, only its two pins remain;
			// the map's favourites toggle brings item 3 back.
			Assert.Matches ("item 0 \"Alpha Inn \".*\n.*item 1 \"Alpha Inn \"", s [4]);
			Assert.DoesNotContain ("item 2", s [4]);
			Assert.Contains ("item 3 \"Alpha Inn \"", s [5]);
		}
	}
}
