using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace AroundMe.Tests
{
	public class HomeJobsTests
	{
		/// <summary>
		/// Returns the 0-based position of the one selected pager dot among all dot lines, and
		/// fails unless exactly one dot is selected; a selected fourth dot gives 3.
		/// </summary>
		static int SelectedDot (string screen)
		{
			var dots = screen.Split ('\n').Where (l => l.Contains ("image=drawable/pager_")).ToList ();
			Assert.Single (dots, l => l.Contains ("pager_selected_light"));
			return dots.FindIndex (l => l.Contains ("pager_selected_light"));
		}

		[Fact]
		public void ASelectedSlideMarksItsDotAndIsKeptAfterComingBackHome ()
		{
			using var ws = new WebServiceRun ();
			var s = WebServiceRun.Screens (WebServiceRun.Device (ws, WebServiceRun.NewDataFolder (), "wait", "select gHomeSliders 3", "screen",
				"item gHomeSliders 3", "wait", "back", "wait", "screen", "select gHomeSliders 5", "item gHomeSliders 0", "wait", "back", "wait", "screen"));
			Assert.Equal (3, s.Length);
			Assert.All (s, x => Assert.StartsWith ("Home", x));
			Assert.Equal (new[] { 3, 3, 5 }, s.Select (SelectedDot));
			Assert.Contains ("selected=3 of 7", s [1]);
		}

		[Fact]
		public void InformationSlideShowsTextStatisticsLogoAndMoreInfoOnlyWithAnAboutUrl ()
		{
			using var ws = new WebServiceRun ();
			string data = WebServiceRun.NewDataFolder ();
			string output = WebServiceRun.Device (ws, data, "wait", "item gHomeSliders 0", "wait", "screen", "tap btnMoreInfo");
			string info = WebServiceRun.Screens (output).Single ();
			Assert.StartsWith ("GeneralInfo", info);
			// The expected statistics are 5 thumbnails, all cached, and 10 detail images, none
			// cached, with today's date in the current culture as the last update check.
			Assert.Contains ("About My Region\\nPlaces to stay and visit.\\nApp statistics\\nEntries: 7 Areas: 2 Towns: 2 Thumbnail images (cached): 5 (5) "
				+ "Detail images (cached): 10 (0) Last update check: " + DateTime.Now.ToString ("dd MMM yy") + "\"", info);
			Assert.Contains ("ivInfoHomeImage ImageView image=bitmap", info);
			Assert.Contains ("INTENT: action=android.intent.action.VIEW data=http://www.example.org ", output);

			// The second run reuses this folder, so blanking the about URL of the type X slides
			// directly in the app's SQLite database takes effect in that run.
			using (var db = new SQLite.SQLiteConnection (Path.Combine (data, "aroundme.db")))
				db.Execute ("UPDATE homeslider SET abouturl = '' WHERE type = 'X'");
			output = WebServiceRun.Device (ws, data, "wait", "item gHomeSliders 0", "wait", "screen", "tap btnMoreInfo");
			Assert.DoesNotContain ("btnMoreInfo Button", output);
			// The hidden button cannot be tapped: the device reports it as not visible, and no
			// browse intent is fired.
			Assert.Contains ("ERROR: btnMoreInfo is not visible", output);
			Assert.DoesNotContain ("INTENT:", output);
		}

		[Fact]
		public void FavouriteStarsFlipAreSavedSurviveARestartAndFilterTheResults ()
		{
			using var ws = new WebServiceRun ();
			string data = WebServiceRun.NewDataFolder ();
			string none = WebServiceRun.Device (ws, data, "wait", "item gHomeSliders 5", "wait", "screen");
			Assert.Contains ("extraText TextView \"You have no favourites yet\"", none);

			// Stars Alpha Inn from the map callout and a second place in the list, then checks the
			// favourites filter. On the events slide it stars Charlie Farm in the list, and then
			// unstars it on the detail screen.
			var s = WebServiceRun.Screens (WebServiceRun.Device (ws, data, "wait", "item gHomeSliders 1", "wait", "maptap mvSearchResults 0 0",
				"tap rlSearchLocationMap", "wait", "tap imgFavourite", "screen", "back", "wait", "tap btnListView", "wait",
				"tap imgFavourite 1", "tap btnFavourites", "wait", "screen", "tap btnFavourites", "wait", "tap btnHome", "wait", "item gHomeSliders 6", "wait",
				"tap EventsList_rowEntryImageFavourite 1", "screen", "item eventsList 1", "wait", "screen", "tap imgEntryFavourite", "screen"));
			Assert.Contains ("\"Alpha Inn\"", s [0]);
			Assert.Contains ("imgFavourite ImageView image=drawable/faved", s [0]);
			Assert.Contains ("rows=2", s [1]);
			Assert.Equal (2, s [1].Split ("image=drawable/faved").Length - 1);
			Assert.Contains ("EventsList_rowEntryName TextView \"Charlie Farm\"\n", s [2]);
			Assert.DoesNotContain ("icon_Favourites_Empty", s [2]);
			Assert.Contains ("favourite_star_full", s [3]);
			Assert.Contains ("favourite_star_empty", s [4]);

			// Started again: Alpha Inn and Bravo Museum are still favourites, Charlie Farm no longer is. Each
			// opening of the F slide loads twice, and every pin's callout still opens its place.
			var callouts = Enumerable.Repeat (new[] { "maptap mvSearchResults 0 0", "tap rlSearchLocationMap", "wait", "screen", "back", "wait",
				"tap btnHome", "wait", "item gHomeSliders 5", "wait" }, 3).SelectMany (x => x);
			s = WebServiceRun.Screens (WebServiceRun.Device (ws, data, new[] { "wait", "item gHomeSliders 6", "wait", "tap btnFavourites", "wait", "screen",
				"tap btnHome", "wait", "item gHomeSliders 5", "wait", "screen" }.Concat (callouts).ToArray ()));
			Assert.Contains ("rows=2", s [0]);
			Assert.DoesNotContain ("Charlie Farm", s [0]);
			Assert.Contains ("item 0 \"Alpha Inn \"", s [1]);
			Assert.Contains ("item 1 \"Bravo Museum \"", s [1]);
			Assert.DoesNotContain ("item 2", s [1]);
			Assert.DoesNotContain ("btnFavs", s [1]);
			Assert.All (s.Skip (2), x => Assert.Contains ("txtBarHeading TextView \"Alpha Inn\"", x));
			// Two screens come before the callouts, plus one per callout round, so a round that
			// printed nothing would leave fewer than five.
			Assert.Equal (5, s.Length);
		}

		[Fact]
		public void HomeAndBackReturnHomeBackOnHomeClosesTheAppAndBackOnUpdateIsIgnored ()
		{
			// A 200 ms delay on every answer keeps the start-up Update screen up long enough for
			// the first back to be tried on it.
			using var ws = new WebServiceRun (200);
			string output = WebServiceRun.Device (ws, WebServiceRun.NewDataFolder (), "back", "screen", "wait",
				"item gHomeSliders 1", "wait", "tap btnHome", "wait", "screen",
				"item gHomeSliders 1", "wait", "tap btnListView", "wait", "item lvEntries 0", "wait", "back", "wait", "screen", "back", "wait", "screen",
				"item gHomeSliders 6", "wait", "tap btnListVenues", "wait", "screen", "back", "wait", "screen",
				"item gHomeSliders 6", "wait", "tap btnHome", "wait", "screen", "item gHomeSliders 0", "wait", "back", "wait", "screen", "back");
			Assert.Equal (new[] { "Update", "Home", "ResultsList", "Home", "ResultsMapEvents", "Home", "Home", "Home" },
				WebServiceRun.Screens (output).Select (x => x.Split ('\n') [0]));
			// The last back, on Home, finishes the app, so the device exits with "APP: finished"
			// before the quit typed after the commands.
			Assert.EndsWith ("APP: finished", output.TrimEnd ());
		}

		[Fact]
		public void ImagesAreCachedStaleOnesDeletedAndMissingOnesShownAfterTheCallback ()
		{
			using var ws = new WebServiceRun ();
			string data = WebServiceRun.NewDataFolder ();
			string images = Path.Combine (data, "images");
			Directory.CreateDirectory (images);
			// A file no URL names, which the first run is expected to delete.
			File.WriteAllText (Path.Combine (images, "STALE"), "x");
			WebServiceRun.Device (ws, data, "wait");
			// The logo, the pin and blob images for fs10, fs11, fs20 and fs21, and seven slide
			// images; with the five thumbnails this makes 21 files.
			var media = new[] { "logo" }.Concat (new[] { "pin", "blob" }.SelectMany (k => new[] { 10, 11, 20, 21 }.Select (n => $"{k}_fs{n}")))
				.Concat (Enumerable.Range (1, 7).Select (n => "slide" + n)).Select (f => $"http://media.example/media/{f}.png");
			var thumbs = new[] { "s1", "v2", "s3", "v4", "s5" }.Select (e => $"http://media.example/img/{e}_b.png");
			// Cached files are expected to be named by the uppercase hex MD5 of their UTF-8 URL.
			// The two sets must match exactly, so STALE is gone and nothing extra was stored.
			Assert.Equal (media.Concat (thumbs).Select (u => Convert.ToHexString (MD5.HashData (Encoding.UTF8.GetBytes (u)))).Order (),
				Directory.GetFiles (images).Select (Path.GetFileName).Order ());

			Directory.Delete (images, true);
			// With the cache folder deleted, images are fetched again and shown once downloaded:
			// seven on Home and five entry thumbnails in the list.
			var s = WebServiceRun.Screens (WebServiceRun.Device (ws, data, "wait", "screen", "item gHomeSliders 1", "wait", "tap btnListView", "wait", "screen"));
			Assert.Equal (7, s [0].Split ("ImageView image=bitmap").Length - 1);
			Assert.Equal (5, s [1].Split ("imgEntryImage ImageView image=bitmap").Length - 1);
		}
	}
}
