/*
 * Tests the rules behind the app's jobs inside the test process. These cover the update manager's
 * retries, cancel and partial updates, the XML value readers, the data provider's search types,
 * how home slides switch filter subs on, and the Search screen's select-all rows. The static
 * constructor points the app at a new data folder and sends every web call through Proxy. It also
 * records each dialog and completion event in Heard, which Next takes from one at a time. Places
 * and ClearData reset the shared database before each search test, and the provider's favourites
 * flag is reset too.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Android.GoogleMaps;
using Android.Locations;
using Xunit;

namespace AroundMe.Tests
{
	/// <summary>
	/// Rules the jobs rest on, through the app's own classes in this process. The app keeps one
	/// database connection per process, so every in-process test is in this one collection.
	/// </summary>
	[Collection ("AroundMe data")]
	public class RulesTests
	{
		// The app's web calls go through this proxy; Port says where (a stand-in or a dead end).
		sealed class Proxy : IWebProxy
		{
			/// <summary>
			/// Port of the server that gets every proxied call; each test sets it before starting
			/// an update.
			/// </summary>
			public static int Port;
			// The next call of this web service method goes where nothing answers.
			public static string FailOnce;
			public ICredentials Credentials { get; set; }
			public Uri GetProxy (Uri destination)
			{
				// Only a path ending in FailOnce is diverted. FailOnce is cleared first, so the
				// retry goes to Port as usual.
				if (FailOnce == null || !destination.AbsolutePath.EndsWith (FailOnce))
					return new Uri ($"http://127.0.0.1:{Port}");
				FailOnce = null;
				// A newly found free port has no listener, so this one call fails to connect.
				return new Uri ($"http://127.0.0.1:{WebServiceRun.FreePort ()}");
			}
			/// <summary>
			/// Loopback requests skip the proxy, so calls made straight to the local servers are
			/// sent directly.
			/// </summary>
			public bool IsBypassed (Uri host) => host.IsLoopback;
		}

		/// <summary>
		/// Holds each dialog title and completion result in the order the events fire.
		/// </summary>
		static readonly BlockingCollection<string> Heard = new BlockingCollection<string> ();

		/// <summary>
		/// Runs once per process, so the handlers are attached to the UpdateManager instance only
		/// once.
		/// </summary>
		static RulesTests ()
		{
			Android.Host.Device.DataFolder = WebServiceRun.NewDataFolder ();
			// Both default proxies are replaced, so calls made through either HTTP API are routed.
			HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new Proxy ();
			var um = UpdateManager.GetInstance ();
			um.onShowDialog += (s, e) => Heard.Add ("dialog " + e.Title);
			um.onUpdateComplete += (s, e) => Heard.Add ("complete " + e.Success);
		}

		static string Next ()
		{
			// Waits up to 30 s for the next event, so a missing one fails the test instead of
			// hanging it.
			Assert.True (Heard.TryTake (out string heard, 30000), "no dialog and no completion within 30 s");
			return heard;
		}

		static string Text (int id) => Android.App.Application.Context.Resources.GetString (id);

		static void ClearData ()
		{
			// Empties every mapped table whose row type is in the app's own namespace.
			foreach (var map in DatabaseHelper.Connection.TableMappings.Where (m => m.MappedType.Namespace == "AroundMe").ToList ())
				DatabaseHelper.Connection.DeleteAll (map);
		}

		[Fact]
		public void FirstLoadFailsOnTheFourthErrorACancelStopsItThenItCompletesAndEachPartialUpdateStoresWhatChanged ()
		{
			ClearData ();
			var um = UpdateManager.GetInstance ();
			// Every call answers 500: three retries, then the error dialog.
			var dead = new TcpListener (IPAddress.Loopback, 0);
			dead.Start ();
			int tries = 0;
			Task.Run (() => {
				while (true) {
					using var c = dead.AcceptTcpClient ();
					var s = c.GetStream ();
					var r = new StreamReader (s);
					// Reads the request headers up to the blank line, then counts the try and
					// answers.
					while (r.ReadLine () != "") {
					}
					Interlocked.Increment (ref tries);
					// Connection: close makes each retry open a new connection, so tries counts
					// every attempt.
					s.Write ("HTTP/1.1 500 Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8);
				}
			});
			Proxy.Port = ((IPEndPoint)dead.LocalEndpoint).Port;
			um.CheckCacheAge ();
			Assert.Equal ("dialog " + Text (Resource.String.error_title), Next ());
			dead.Stop ();
			// The first call plus three retries make four.
			Assert.Equal (4, tries);

			// A cancel while the configuration is on its way: nothing of the late answer is kept.
			using (var slow = new WebServiceRun (1500)) {
				Proxy.Port = slow.Port;
				um.CheckCacheAge ();
				// The first cancel succeeds and shows the cancel dialog; a second one finds
				// nothing left to cancel.
				Assert.True (um.cancelUpdate ());
				Assert.Equal ("dialog " + Text (Resource.String.cancel_title), Next ());
				Assert.False (um.cancelUpdate ());
				// Sleeps longer than the 1500 given to the slow server, so its late answer has
				// arrived before the checks.
				Thread.Sleep (2500);
				Assert.Equal (UpdateManager.UpdateStatus.Failed, um.DataUpdateStatus);
				Assert.Equal (0, Repository.Count<Configuration> ());
				Assert.False (UpdateManager.IsUpdating);
			}

			// One download that fails once is started again.
			string file = Path.Combine (WebServiceRun.NewDataFolder (), "data.xml");
			// Works on a copy, so the partial updates below can rewrite it without touching the
			// shared data file.
			File.Copy (WebServiceRun.DataFile, file);
			using var ws = new WebServiceRun (0, file);
			Proxy.Port = ws.Port;
			// The first request to the filters method fails, and the update still completes.
			Proxy.FailOnce = "dmsXiPhoneGetFilters";
			um.CheckCacheAge ();
			Assert.Equal ("complete True", Next ());
			Assert.False (UpdateManager.IsUpdating);
			Assert.Equal (7, Repository.Count<HomeSlider> ());
			// The full update stores the lastUpdated preference that the later partial updates
			// start from.
			Assert.NotNull (Android.Preferences.PreferenceManager.GetDefaultSharedPreferences (Android.App.Application.Context).GetString ("lastUpdated", null));

			// The server changes rows after the last update, which is set back to a day before.
			void partial (string lastUpdated, params string[] changes)
			{
				string xml = File.ReadAllText (file);
				// changes holds pairs: each even entry is replaced by the odd entry after it, at
				// every place it occurs in the file.
				for (int i = 0; i < changes.Length; i += 2)
					xml = xml.Replace (changes [i], changes [i + 1]);
				File.WriteAllText (file, xml);
				var edit = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences (Android.App.Application.Context).Edit ();
				// lastUpdated is set before the check, so only server rows with a later LastUpdate
				// count as changed.
				edit.PutString ("lastUpdated", lastUpdated);
				edit.Commit ();
				um.CheckCacheAge ();
				Assert.Equal ("complete True", Next ());
			}
			// Gives an event's dates as whole days from today, ascending and space-separated, e.g.
			// "4 8" for dates four and eight days ahead.
			string days (string ev) => string.Join (" ", Repository.Where<EventDates> (d => d.EventId == ev).ToList ()
				.Select (d => (d.EventStart.Date - DateTime.Today).Days).OrderBy (d => d));

			// Only an event: a new day and a second category.
			partial ("2025/06/02", "EntryID=\"S3\" LastUpdate=\"2025-02-15", "EntryID=\"S3\" LastUpdate=\"2025-06-02", "Subs=\"FS21\">", "Subs=\"FS21,FS20\">",
				"Day=\"3\"", "Day=\"4\"");
			// Day 3 became 4 and the other date stays at 8, so the event's old dates were replaced
			// rather than kept beside the new ones.
			Assert.Equal ("4 8", days ("EV2"));
			Assert.Equal ("FS20 FS21", string.Join (" ", Repository.Where<Event_FilterSub> (l => l.EventId == "EV2").ToList ().Select (l => l.FilterSubId).OrderBy (f => f)));
			// A place and another event.
			partial ("2025/07/02", "EntryID=\"V2\" LastUpdate=\"2025-02-01", "EntryID=\"V2\" LastUpdate=\"2025-07-02", "Day=\"20\"", "Day=\"21\"",
				"Name=\"Alpha Inn\" Latitude=\"51.505\" Longitude=\"-0.125\" LastUpdate=\"2025-03-01", "Name=\"Alpha Inn and Bar\" Latitude=\"51.505\" Longitude=\"-0.125\" LastUpdate=\"2025-07-02");
			Assert.Equal ("Alpha Inn and Bar", Repository.GetById<Entry> ("S1").Name);
			Assert.Equal ("21", days ("EV3"));
			// EV2 is unchanged by the second update, and the table holds five dates, so no date
			// row was added twice.
			Assert.Equal ("4 8", days ("EV2"));
			Assert.Equal (5, Repository.Count<EventDates> ());
		}

		[Fact]
		public void MissingOrBadNodesGiveTheDefaults ()
		{
			var um = UpdateManager.GetInstance ();
			XElement bad = new XElement ("x", "bad"), empty = new XElement ("x", "");
			Assert.Equal ("", um.GetXElementValueString (null));
			Assert.Equal ("333333", um.GetXElementValueString (null, "333333"));
			// An empty node gives its empty text; the default applies only to a missing node.
			Assert.Equal ("", um.GetXElementValueString (empty, "333333"));
			Assert.Equal (8, um.GetXElementValueInt (null, 8));
			Assert.Equal (12, um.GetXElementValueInt (new XElement ("x", "12"), 8));
			// Text that is not a number gives 0, not the default.
			Assert.Equal (0, um.GetXElementValueInt (bad, 8));
			Assert.Equal (0f, um.GetXElementValueFloat (null));
			Assert.Equal (0f, um.GetXElementValueFloat (bad));
			Assert.Equal (51.5f, um.GetXElementValueFloat (new XElement ("x", "51.5")));
			// On a phone whose numbers have a decimal comma too.
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo ("de-DE");
			try {
				// The float reader parses a dot whatever the current culture, so "51.505" is not
				// read with the dot as a group separator.
				Assert.Equal (51.505f, um.GetXElementValueFloat (new XElement ("x", "51.505")));
			} finally {
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal (DateTime.MinValue, um.GetXElementValueDate (null));
			Assert.Equal (DateTime.MinValue, um.GetXElementValueDate (bad));
			Assert.Equal (new DateTime (2025, 1, 2), um.GetXElementValueDate (new XElement ("x", "2025-01-02T00:00:00")));
			Assert.True (um.GetXElementValueBool (null, true));
			// Unreadable text gives false, not the default.
			Assert.False (um.GetXElementValueBool (bad, true));
			Assert.True (um.GetXElementValueBool (new XElement ("x", "true"), false));
		}

		// The places of jobs.md §5: Z6 has no position and N7 no filter sub, so neither is ever found.
		static DataProvider Places ()
		{
			// Starts from empty tables, so only the rows below exist.
			ClearData ();
			var db = DatabaseHelper.Connection;
			db.Insert (new Filter { Id = "F1", Name = "Stay", Priority = 1 });
			db.Insert (new Filter { Id = "F2", Name = "Visit", Priority = 2 });
			// Two subs for each filter, all of them active.
			foreach (var (id, filter) in new[] { ("FS10", "F1"), ("FS11", "F1"), ("FS20", "F2"), ("FS21", "F2") })
				db.Insert (new FilterSub { Id = id, Name = id, FilterId = filter, Active = true });
			foreach (var (id, lat, lng, sub, area) in new[] { ("S1", 51.505f, -0.125f, "FS11", "A1"), ("V2", 51.53f, -0.18f, "FS20", "A1"),
				("S3", 51.59f, -0.29f, "FS21", "A2"), ("V4", 51.45f, -0.02f, "FS10", "A2"), ("S5", 51.40f, 0.05f, "FS10", ""),
				("Z6", 0f, 0f, "FS10", ""), ("N7", 51.51f, -0.13f, "", "") }) {
				// S1 and S3 are the favourites.
				db.Insert (new Entry { Id = id, Name = id, Latitude = lat, Longitude = lng, Favourite = id == "S1" || id == "S3" });
				if (sub != "")
					db.Insert (new Entry_FilterSub { Id = id + sub, EntryId = id, FilterSubId = sub });
				if (area != "")
					db.Insert (new Entry_Area { Id = id + area, EntryId = id, AreaId = area });
			}
			var dp = DataProvider.GetInstance ();
			// The instance GetInstance returns may have been changed by an earlier test, so the
			// favourites flag is reset.
			dp.ShowFavouritesOnly = false;
			return dp;
		}

		static string Found (DataProvider dp, LocationSearchType type, int miles = 8)
		{
			dp.SearchType = type;
			dp.SearchDistance = miles;
			dp.PopulateSearchResults (true);
			// Lists the ids in order with distances to two decimals, e.g. S1:0.41.
			return string.Join (" ", dp.LocationSearchResultList.OrderBy (e => e.Id).Select (e => $"{e.Id}:{e.Distance:0.00}"));
		}

		[Fact]
		public void EachSearchTypeFindsItsPlacesWithTheirDistances ()
		{
			var dp = Places ();
			// All ignores distance, so every place with a position and a sub appears at 0.00.
			Assert.Equal ("S1:0.00 S3:0.00 S5:0.00 V2:0.00 V4:0.00", Found (dp, LocationSearchType.All));
			// A search again without a reload keeps the places.
			dp.PopulateSearchResults (false);
			Assert.Equal (5, dp.LocationSearchResultList.Count);
			dp.SearchArea = new Area { Id = "A2" };
			Assert.Equal ("S3:0.00 V4:0.00", Found (dp, LocationSearchType.Area));
			dp.SearchTown = new Town { Id = "T1", Latitude = 51.5f, Longitude = -0.12f };
			// Within 8 miles of the town at 51.5, -0.12, S3 and S5 lie too far away and drop out.
			Assert.Equal ("S1:0.41 V2:3.32 V4:5.53", Found (dp, LocationSearchType.Town));
			// GeoPoint takes microdegrees: 51620000 is 51.62 degrees of latitude and -330000 is
			// -0.33 degrees of longitude.
			dp.PinLocation = new GeoPoint (51620000, -330000);
			Assert.Equal ("S3:2.70 V2:8.97", Found (dp, LocationSearchType.Pin, 10));
			dp.CurrentLocation = new Location ("gps") { Latitude = 51.52, Longitude = -0.15 };
			// With the default radius of 8 miles, S5 is left out.
			Assert.Equal ("S1:1.50 S3:7.73 V2:1.47 V4:7.41", Found (dp, LocationSearchType.MyLocation));
		}

		[Fact]
		public void FavouritesOnlyAnInactiveSubOrAnUnknownOriginNarrowTheSearch ()
		{
			var dp = Places ();
			dp.ShowFavouritesOnly = true;
			Assert.Equal ("S1:0.00 S3:0.00", Found (dp, LocationSearchType.All));
			dp.ShowFavouritesOnly = false;
			// Deactivating FS10 removes V4 and S5, the entries it links that have a position.
			Repository.NonQuery ("UPDATE filtersub SET active = 0 WHERE id = ?", "FS10");
			Assert.Equal ("S1:0.00 S3:0.00 V2:0.00", Found (dp, LocationSearchType.All));
			dp.SearchTown = null;
			dp.PinLocation = null;
			dp.CurrentLocation = null;
			// With no town, pin or current location, these searches find nothing even at 50 miles.
			Assert.Equal ("", Found (dp, LocationSearchType.Town, 50));
			Assert.Equal ("", Found (dp, LocationSearchType.Pin, 50));
			Assert.Equal ("", Found (dp, LocationSearchType.MyLocation, 50));
		}

		[Fact]
		public void ASlideWithLinkedSubsTurnsOnOnlyThoseAndOneWithoutTurnsOnAll ()
		{
			Places ();
			var db = DatabaseHelper.Connection;
			db.Insert (new HomeSlider_FilterSub { Id = "1", HomeSliderId = "4", FilterSubId = "FS10" });
			// Ids of every active filter and filter sub, sorted.
			string active () => string.Join (" ", db.Table<Filter> ().ToList ().Where (f => f.Active).Select (f => f.Id)
				.Concat (db.Table<FilterSub> ().ToList ().Where (f => f.Active).Select (f => f.Id)).OrderBy (id => id));
			new HomeSlider { Id = "4" }.SetFilterSubsActive ();
			// Slide 4's one linked sub is all that is left on; both filters are off.
			Assert.Equal ("FS10", active ());
			new HomeSlider { Id = "6" }.SetFilterSubsActive ();
			// Slide 6 has no linked subs, so every filter and sub is switched on.
			Assert.Equal ("F1 F2 FS10 FS11 FS20 FS21", active ());
		}

		// Each filter sub row of the Search screen: its name, and + when its tick shows.
		static string Ticks (string output)
		{
			// Starts at the last Search screen in the output.
			var lines = output.Substring (output.LastIndexOf ("SCREEN: Search")).Split ('\n');
			// A row's name is its first quoted text. Its tick, when shown, is on the line right
			// after it; otherwise - is added.
			return string.Join (" ", lines.Select ((l, i) => (l, i)).Where (x => x.l.Contains ("textViewFilterSubItemName"))
				.Select (x => x.l.Split ('"') [1] + (lines [x.i + 1].Contains ("imageViewFilterTick") ? "+" : "-")));
		}

		[Fact]
		public void SearchSelectAllCopiesToItsSubsAndASubRowTogglesOnlyItself ()
		{
			using var ws = new WebServiceRun ();
			string data = WebServiceRun.NewDataFolder ();
			// Rows: 0 Stay "Select all", 1 Hotels, 2 Inns, 3 Visit "Select all", 4 Museums, 5 Farms; all on after slide A.
			string output = WebServiceRun.Device (ws, data, "wait", "item gHomeSliders 1", "wait", "tap btnListingsView", "wait",
				"tap linearLayoutFilterSubItem 1", "tap linearLayoutFilterSubItem 0", "tap linearLayoutFilterSubItem 0",
				"tap linearLayoutFilterSubItem 4", "tap linearLayoutFilterSubItem 3", "tap linearLayoutFilterSubItem 5", "screen", "tap buttonConfirmSearchType", "wait", "tap btnListingsView", "wait", "screen");
			// Hotels off, then Stay's select all twice (all off, then all on), leaves Stay all
			// ticked. Museums off, then Visit's select all off clears both of its subs, and Farms
			// on gives the last three.
			string expected = "Select all+ Hotels+ Inns+ Select all- Museums- Farms+";
			// The first check reads the Search screen as the taps left it. The second reads the
			// screen reopened after the confirm.
			Assert.Equal (expected, Ticks (output.Remove (output.LastIndexOf ("SCREEN: Search"))));
			Assert.Equal (expected, Ticks (output));
		}
	}
}
