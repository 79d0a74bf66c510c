/*
 * Drives the app end to end for the place-finding jobs. Each test starts a local web service and
 * runs a device session in a new data folder with a scripted list of commands. It then checks the
 * printed screens, item titles and intents. Screens puts a wait before the commands, fails the
 * test on any crash line and splits the output into one string per screen command. Open adds a tap
 * on a home slide first. Items pulls the item titles out of one screen, so the exact comparisons
 * check both their order and their count.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AroundMe.Tests
{
	public class PlacesJobsTests
	{
		// Downloads into a fresh data folder, runs the commands and gives each printed screen.
		static string[] Screens (params string[] commands)
		{
			using var ws = new WebServiceRun ();
			// The leading wait lets the first download finish in the fresh folder, so every later
			// command sees the full data set.
			string output = WebServiceRun.Device (ws, WebServiceRun.NewDataFolder (), new[] { "wait" }.Concat (commands).ToArray ());
			// This is checked on the whole output, so a crash after the last screen still fails
			// the test.
			Assert.DoesNotContain ("CRASH:", output);
			return WebServiceRun.Screens (output);
		}

		// The map items' titles on a screen.
		static string[] Items (string screen)
		{
			// Matches lines such as item 2 "Delta Hotel" and keeps the quoted text trimmed. A
			// title with a distance, like "Bravo Museum 9.0 miles", comes back as one string.
			return Regex.Matches (screen, "item \\d+ \"([^\"]*)\"").Select (m => m.Groups [1].Value.Trim ()).ToArray ();
		}

		/// <summary>
		/// Taps home slide number slide and waits for its results before the given commands run.
		/// </summary>
		static string[] Open (string slide, params string[] commands)
		{
			return Screens (new[] { "item gHomeSliders " + slide, "wait" }.Concat (commands).ToArray ());
		}

		[Fact]
		public void AllPlacesShowOnePinEachAndACalloutOpensTheDetail ()
		{
			// s[0] is the map of slide 1. s[1] comes after tapping the second map item, Bravo
			// Museum, and shows its callout. s[2] is the detail opened from that callout.
			var s = Open ("1", "screen", "maptap mvSearchResults 0 1", "screen", "tap rlSearchLocationMap", "wait", "screen");
			Assert.Equal (new[] { "Alpha Inn", "Bravo Museum", "Charlie Farm", "Delta Hotel", "Echo Lodge" }, Items (s [0]));
			// The callout title carries a trailing space, and the match includes it.
			Assert.Contains ("txtEntryTitle TextView \"Bravo Museum \"", s [1]);
			Assert.Contains ("txtBarHeading TextView \"Bravo Museum\"", s [2]);
		}

		[Fact]
		public void ListShowsTheSameResultsAndTheMapStillOpensTheRightPlaceAfterwards ()
		{
			// Slide 2 has three results. The list's second row opens Bravo Museum. After Back and
			// the switch to the map, map item 2 is Delta Hotel, the third of the same three
			// results.
			var s = Open ("2", "tap btnListView", "wait", "screen", "item lvEntries 1", "wait", "screen", "back", "wait",
				"tap btnResultsMap", "wait", "maptap mvSearchResults 0 2", "tap rlSearchLocationMap", "wait", "screen");
			Assert.Contains ("rows=3", s [0]);
			foreach (var row in new[] { "Alpha Inn|Cosy inn|0.4 miles", "Bravo Museum|Local history|3.3 miles", "Delta Hotel|Rooms by the river|5.5 miles" })
				Assert.Matches (string.Join ("\"\\s+txt\\w+ TextView \"", row.Split ('|')), s [0]);
			Assert.Contains ("txtBarHeading TextView \"Bravo Museum\"", s [1]);
			Assert.Contains ("txtBarHeading TextView \"Delta Hotel\"", s [2]);
		}

		[Fact]
		public void NearATownShowsOnlyPlacesWithinTheDistanceWithTheirMiles ()
		{
			// Picks town 1 and sets the distance seek bar to 9. Each title then carries the
			// place's distance from that town, and places farther away are absent.
			var s = Open ("2", "tap btnListingsView", "wait", "tap buttonSearchTypeTown", "select spinnerTownSelect 1",
				"seek seekBarSearchDistance 9", "tap buttonConfirmSearchType", "wait", "screen");
			Assert.Equal (new[] { "Bravo Museum 9.0 miles", "Charlie Farm 2.7 miles" }, Items (s [0]));
		}

		[Fact]
		public void InAnAreaShowsOnlyPlacesOfThatAreaAndTheSlidesSubs ()
		{
			var s = Open ("3", "screen", "tap btnListingsView", "wait", "tap buttonSearchTypeArea", "select spinnerAreaSelect 0",
				"tap linearLayoutFilterSubItem 0", "tap linearLayoutFilterSubItem 3", "tap buttonConfirmSearchType", "wait", "screen");
			Assert.Equal (new[] { "Delta Hotel" }, Items (s [0]));
			Assert.Equal (new[] { "Alpha Inn", "Bravo Museum" }, Items (s [1]));
		}

		[Fact]
		public void NearMeShowsPlacesAroundTheFixOnFirstOpenAndReloadsOnAMove ()
		{
			// The fix is set before slide 4 opens, so the first load already has a position. The
			// second fix moves only 0.0004 degrees of latitude and the third several miles. The
			// last returns to the start while the list is shown.
			var s = Screens ("gps 51.52 -0.15", "item gHomeSliders 4", "wait", "screen", "gps 51.5204 -0.15", "wait", "screen",
				"gps 51.45 -0.03", "wait", "screen", "tap btnListView", "wait", "gps 51.52 -0.15", "wait", "screen");
			var near = new[] { "Alpha Inn 1.5 miles", "Bravo Museum 1.5 miles", "Charlie Farm 7.7 miles", "Delta Hotel 7.4 miles" };
			Assert.Equal (near, Items (s [0]));
			// After the small move the map centre is still the first fix.
			Assert.Contains ("centre 51.520000,-0.150000", s [1]);
			// From the third fix Delta Hotel is 0.4 miles away, and Bravo Museum and Charlie Farm
			// are no longer found.
			Assert.Equal (new[] { "Alpha Inn 5.6 miles", "Delta Hotel 0.4 miles", "Echo Lodge 4.9 miles" }, Items (s [2]));
			// Each reload keeps the one position overlay.
			Assert.Single (Regex.Matches (s [2], "MyLocationOverlay"));
			// The list reloads for the fix back at the start and has four rows again. Charlie
			// Farm's distance sits two lines below its name.
			Assert.Contains ("rows=4", s [3]);
			Assert.Matches ("\"Charlie Farm\"\n.*\n *txtDistance TextView \"7.7 miles\"", s [3]);
		}

		[Fact]
		public void NearAPinShowsPlacesAroundItAndADragRecomputesThem ()
		{
			// Pin tip at the map centre (240, 364); the drop lands 150 px right and 250 px down.
			var s = Open ("1", "tap btnPin", "screen", "tap btnPin", "screen", "tap btnListingsView", "wait", "tap buttonSearchTypePin",
				"tap buttonConfirmSearchType", "wait", "screen", "touch mvSearchResults down 240 356",
				"touch mvSearchResults move 390 606", "touch mvSearchResults up 390 606", "wait", "screen");
			// The first tap on btnPin adds the pin overlay, and the second removes it.
			Assert.Contains ("PinItemOverlay", s [0]);
			Assert.DoesNotContain ("PinItemOverlay", s [1]);
			// A pin search from the untouched pin lists the pin itself as the last item, named
			// Pin, at its own position.
			Assert.Equal (new[] { "Alpha Inn 0.4 miles", "Bravo Museum 3.3 miles", "Delta Hotel 5.5 miles", "Pin" }, Items (s [2]));
			Assert.Contains ("\"Pin\" 51.500000,-0.119999", s [2]);
			// The dragged pin's new position gives a different set of places, with the pin still
			// last.
			Assert.Equal (new[] { "Delta Hotel 3.9 miles", "Echo Lodge 2.9 miles", "Pin" }, Items (s [3]));
		}

		[Fact]
		public void CategoriesTickAndUntickAndConfirmShowsOnlyTickedSubs ()
		{
			// search opens the Search screen, and confirm runs the search and prints its result.
			// Each of the three rounds therefore gives a Search screen and then its results: six
			// screens in all.
			string[] search = { "tap btnListingsView", "wait" }, confirm = { "tap buttonConfirmSearchType", "wait", "screen" };
			var s = Open ("1", search.Concat (new[] { "tap linearLayoutFilterSubItem 0", "screen" }).Concat (confirm)
				.Concat (search).Concat (new[] { "tap linearLayoutFilterSubItem 4", "screen" }).Concat (confirm)
				.Concat (search).Concat (new[] { "tap buttonFilterCancel", "wait", "screen" }).Concat (confirm).ToArray ());
			// Unticking "Stay" leaves the three ticks of "Visit"; unticking "Museums" leaves two.
			Assert.Equal (3, Regex.Matches (s [0], "imageViewFilterTick").Count);
			// All three ticks come after the Visit heading, so no row of Stay is ticked.
			Assert.True (s [0].IndexOf ("imageViewFilterTick") > s [0].IndexOf ("\"Visit\""));
			Assert.Equal (new[] { "Bravo Museum", "Charlie Farm" }, Items (s [1]));
			// The Museums row is followed straight by the next row with no tick, while Farms keeps
			// its tick.
			Assert.Matches ("Museums\"\\s+linearLayoutFilterSubItem[\\s\\S]*Farms\"\\s+imageViewFilterTick", s [2]);
			Assert.Equal (2, Regex.Matches (s [2], "imageViewFilterTick").Count);
			Assert.Equal (new[] { "Charlie Farm" }, Items (s [3]));
			// buttonFilterCancel removes every tick. Confirming then finds no place and shows the
			// empty text.
			Assert.DoesNotContain ("imageViewFilterTick", s [4]);
			Assert.Empty (Items (s [5]));
			Assert.Contains ("extraText TextView \"Nothing to show\"", s [5]);
		}

		[Fact]
		public void MyPositionButtonShowsTheFixAndFitsTheMapThenRemovesIt ()
		{
			// The fix at 51.62, -0.33 is set before slide 2 opens. The first tap shows it and
			// zooms out from 11 to 10, and the second tap takes the overlay away.
			var s = Screens ("gps 51.62 -0.33", "item gHomeSliders 2", "wait", "screen", "tap btnMyLocation", "wait", "screen",
				"tap btnMyLocation", "wait", "screen");
			Assert.Contains ("zoom 11", s [0]);
			Assert.Contains ("my location 51.620000,-0.330000", s [1]);
			Assert.Contains ("zoom 10", s [1]);
			Assert.DoesNotContain ("MyLocationOverlay", s [2]);
		}

		[Fact]
		public void PlaceDetailShowsTextGalleryAndSendsIntents ()
		{
			// Builds the commands that tap map item n, open its detail from the callout and print
			// it.
			string[] open (string n) => new[] { "maptap mvSearchResults 0 " + n, "tap rlSearchLocationMap", "wait", "screen" };
			using var ws = new WebServiceRun ();
			string data = WebServiceRun.NewDataFolder ();
			string output = WebServiceRun.Device (ws, data, new[] { "wait", "item gHomeSliders 1", "wait" }
				.Concat (open ("0")).Concat (new[] { "tap btnCall", "tap btnBook", "tap btnDirections", "tap btnEmail", "back" }).Concat (open ("2")).ToArray ());
			var s = WebServiceRun.Screens (output);
			Assert.Contains ("txtBarHeading TextView \"Alpha Inn\"", s [0]);
			// The description reaches the WebView with its heading and text separated by a
			// newline.
			Assert.Contains ("wbDescription WebView \"Rooms\\nSix rooms.\"", s [0]);
			// The gallery row holds these two images in this order, followed directly by the next
			// LinearLayout.
			Assert.Matches ("pmLayGalleryPageImages LinearLayout\\s+ImageView image=drawable/ball_image\\s+ImageView image=drawable/rounded_edges_circle\\s+LinearLayout", s [0]);
			Assert.Contains ("INTENT: action=android.intent.action.DIAL data=tel:01234 567890", output);
			Assert.Contains ("data=http://www.alphainn.example type", output);
			Assert.Contains ("data=http://maps.google.com/?daddr=51.505,-0.125", output);
			Assert.Contains ("data=mailto:?subject=Alpha%20Inn%20looks%20like%20a%20good%20place%20to%20stay&body=This%20looks%20like%20a%20good%20place%20to%20stay%2C%20%27Alpha%20Inn%27%20%0AWeb%3A%20http%3A%2F%2Fwww.alphainn.example%20%0ATel%3A%2001234%20567890 ", output);
			Assert.Contains ("txtBarHeading TextView \"Charlie Farm\"", s [1]);
			// For map item 2, Charlie Farm, Book and Call are shown disabled.
			Assert.Contains ("btnBook Button \"Book\" [disabled]", s [1]);
			Assert.Contains ("btnCall ImageButton [disabled]", s [1]);

			// A place without its detail row, on a phone whose language writes decimal commas.
			using (var db = new SQLite.SQLiteConnection (Path.Combine (data, "aroundme.db")))
				db.Execute ("DELETE FROM entrydetail WHERE id = 'S1'");
			// LC_ALL is set for this whole test process, so the finally block must clear it.
			// Otherwise it would carry into later runs.
			Environment.SetEnvironmentVariable ("LC_ALL", "de_DE.UTF-8");
			try {
				output = WebServiceRun.Device (ws, data, new[] { "wait", "item gHomeSliders 1", "wait" }.Concat (open ("0")).Append ("tap btnDirections").ToArray ());
			} finally {
				Environment.SetEnvironmentVariable ("LC_ALL", null);
			}
			Assert.Contains ("btnCall ImageButton [disabled]", output);
			// The trailing space ends the URL right after -0.125. This shows the coordinates keep
			// their decimal points under a decimal-comma locale.
			Assert.Contains ("data=http://maps.google.com/?daddr=51.505,-0.125 ", output);
		}

		[Fact]
		public void SearchResultsShowsTheCurrentResultsOnMapAndListInAFreshProcess ()
		{
			using var ws = new WebServiceRun ();
			string data = WebServiceRun.NewDataFolder ();
			// The first run only fills the folder and opens slide 1. The next run starts
			// SearchResults directly in a new process.
			WebServiceRun.Device (ws, data, "wait", "item gHomeSliders 1", "wait");
			string output = WebServiceRun.Device (ws, data, "wait", "start SearchResults", "wait", "screen", "tap btnRight", "wait", "screen",
				"item lvResults 3", "wait", "screen", "back", "wait", "tap btnLeft", "wait", "screen");
			var s = WebServiceRun.Screens (output);
			// Leaving before the first load has drawn the map: the first Back closes the loading dialog.
			Assert.DoesNotContain ("CRASH:", WebServiceRun.Device (ws, data, "wait", "start SearchResults", "back", "back", "wait"));
			Assert.Equal (new[] { "Alpha Inn", "Bravo Museum", "Charlie Farm", "Delta Hotel", "Echo Lodge" }, Items (s [0]));
			// btnRight switches to the list, with one row for each of the five results. Item 3
			// then opens Delta Hotel.
			Assert.Contains ("lvResults ListView rows=5", s [1]);
			Assert.Contains ("txtBarHeading TextView \"Delta Hotel\"", s [2]);
			Assert.Contains ("mvSearchResults MapView", s [3]);
			// Back and btnLeft return to the map, and the list is gone from the screen.
			Assert.DoesNotContain ("lvResults", s [3]);
		}
	}
}
