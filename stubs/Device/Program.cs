// Stand-in of the phone that runs the AroundMe app: loads the app, starts it, and reads one typed command a line from stdin.
//
// Usage: dotnet Device.dll [--data DIR] [--network off]
//   --data DIR   the app's data folder (database, preferences, image cache); default ./device-data.
//   --network off   the phone starts with its network switched off.
// Commands: screen | tap ID [N] | item ID N | select ID N | seek ID N | date Y M D | maptap ID OVERLAY ITEM
//   | touch ID down|move|up X Y | gps LAT LNG | network on|off | dialog BUTTON | back | start ACTIVITY
//   | wait [SECONDS] | quit
// ID is a name from Resource.Id; "tap ID N" taps the N-th (from 0) view with that id, e.g. in list rows.
// Output on stdout, one line each: SCREEN:/VIEW lines, TOAST: text, DIALOG: title | message | buttons,
// INTENT: action=... data=... type=... extras=..., ERROR: why a command could not run, WAIT: timeout,
// CRASH: an exception the app did not catch (exit code 1), APP: finished (the last activity finished; exit 0).
// The app's log goes to stderr as "D/tag: message".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace AroundMe.Device
{
	static class Program
	{
		static Assembly app;

		static int Main (string[] args)
		{
			string data = Path.Combine (Directory.GetCurrentDirectory (), "device-data");
			for (int i = 0; i < args.Length - 1; i++)
				if (args [i] == "--data")
					data = args [i + 1];
				else if (args [i] == "--network")
					Android.Host.Device.NetworkOn = args [i + 1] != "off";
			Android.Host.Device.DataFolder = Path.GetFullPath (data);
			Directory.CreateDirectory (Android.Host.Device.DataFolder);

			app = Assembly.Load (new AssemblyName ("AroundMe"));
			Android.Host.Device.AppAssembly = app;
			Android.Host.Device.Crashed += Crash;
			Android.Host.Device.Finished += () => {
				Android.Host.Device.Print ("APP: finished");
				Environment.Exit (0);
			};
			AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash ((Exception)e.ExceptionObject);
			Work.Track ();
			Android.Host.Device.StartUiThread ();

			Run (() => {
				var appType = app.GetTypes ().FirstOrDefault (t => t.GetCustomAttribute<ApplicationAttribute> () != null);
				if (appType != null) {
					var application = (Application)Activator.CreateInstance (appType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
						null, new object [] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
					application.OnCreate ();
				}
				var main = app.GetTypes ().First (t => { var a = t.GetCustomAttribute<ActivityAttribute> (); return a != null && a.MainLauncher; });
				Activity.Launch (new Intent (Application.Context, main), null, -1);
			});

			string line;
			while ((line = Console.In.ReadLine ()) != null) {
				var words = line.Trim ().Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || words [0].StartsWith ("#"))
					continue;
				// As on a phone, a touch lands after the UI thread has done what is queued.
				for (int i = 0; i < 200 && Android.Host.Device.PendingUiActions > 0; i++)
					System.Threading.Thread.Sleep (5);
				try {
					if (!Command (words))
						return 0;
				} catch (FormatException) {
					Android.Host.Device.Print ("ERROR: bad arguments: " + line.Trim ());
				} catch (IndexOutOfRangeException) {
					Android.Host.Device.Print ("ERROR: missing arguments: " + line.Trim ());
				}
			}
			return 0;
		}

		// Runs an action on the UI thread and waits; an exception there is the app's crash.
		static void Run (Action a)
		{
			try {
				Android.Host.Device.Invoke (a);
			} catch (Exception e) {
				Crash (e);
			}
		}

		static void Crash (Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Android.Runtime.AndroidEnvironment.RaiseUnhandled (e);
			Console.Error.WriteLine (e);
			Android.Host.Device.Print ("CRASH: " + e.GetType ().Name + ": " + e.Message);
			Environment.Exit (1);
		}

		static void Error (string text)
		{
			Android.Host.Device.Print ("ERROR: " + text);
		}

		static int Int (string s)
		{
			return int.Parse (s, CultureInfo.InvariantCulture);
		}

		// False when the device should stop.
		static bool Command (string[] w)
		{
			switch (w [0]) {
			case "quit":
				return false;
			case "wait":
				if (!Work.WaitIdle (TimeSpan.FromSeconds (w.Length > 1 ? double.Parse (w [1], CultureInfo.InvariantCulture) : 60)))
					Android.Host.Device.Print ("WAIT: timeout");
				return true;
			case "gps":
				Android.Host.Device.GpsFix = new Android.Locations.Location (Android.Locations.LocationManager.GpsProvider) {
					Latitude = double.Parse (w [1], CultureInfo.InvariantCulture),
					Longitude = double.Parse (w [2], CultureInfo.InvariantCulture),
				};
				return true;
			case "network":
				if (w [1] != "on" && w [1] != "off")
					throw new FormatException ();
				Android.Host.Device.NetworkOn = w [1] == "on";
				return true;
			case "screen":
				Run (Screen);
				return true;
			case "back":
				Run (() => {
					var d = Android.Host.Device.TopDialog;
					if (d != null)
						d.Dismiss ();
					else if (Android.Host.Device.ForegroundActivity != null)
						Android.Host.Device.ForegroundActivity.OnBackPressed ();
				});
				return true;
			case "dialog":
				Run (() => {
					var d = Android.Host.Device.TopDialog;
					if (d == null)
						Error ("no dialog open");
					else if (!d.Answer (w [1]))
						Error ("the dialog has no button " + w [1]);
				});
				return true;
			case "date":
				int year = Int (w [1]), month = Int (w [2]), day = Int (w [3]);
				Run (() => {
					var d = Android.Host.Device.TopDialog as DatePickerDialog;
					if (d == null) {
						Error ("no date picker open");
						return;
					}
					d.UpdateDate (year, month - 1, day);
					d.Answer ("positive");
				});
				return true;
			case "start":
				var type = app.GetTypes ().FirstOrDefault (t => t.Name == w [1] && typeof (Activity).IsAssignableFrom (t));
				if (type == null)
					Error ("no activity " + w [1]);
				else
					Run (() => Activity.Launch (new Intent (Application.Context, type), null, -1));
				return true;
			case "tap":
				OnView (w [1], w.Length > 2 ? Int (w [2]) : 0, v => {
					if (!v.Enabled)
						Error (w [1] + " is disabled");
					else if (!v.PerformClick ())
						Error (w [1] + " does not react to taps");
				});
				return true;
			case "item":
			case "select":
				OnView (w [1], 0, v => {
					var av = v as AdapterView;
					int n = Int (w [2]);
					if (av == null)
						Error (w [1] + " is not a list");
					else if (n < 0 || n >= av.ChildCount)
						Error (w [1] + " has no item " + n);
					else if (w [0] == "item")
						av.PerformItemClick (n);
					else
						av.Select (n);
				});
				return true;
			case "seek":
				OnView (w [1], 0, v => {
					var sb = v as SeekBar;
					if (sb == null)
						Error (w [1] + " is not a seek bar");
					else if (!sb.Enabled)
						Error (w [1] + " is disabled");
					else
						sb.SeekByUser (Int (w [2]));
				});
				return true;
			case "maptap":
				OnView (w [1], 0, v => {
					var map = v as Android.GoogleMaps.MapView;
					if (map == null)
						Error (w [1] + " is not a map");
					else if (!map.TapItem (Int (w [2]), Int (w [3])))
						Error (w [1] + " has no item " + w [3] + " in overlay " + w [2]);
				});
				return true;
			case "touch":
				var action = w [2] == "down" ? MotionEventActions.Down : w [2] == "move" ? MotionEventActions.Move
					: w [2] == "up" ? MotionEventActions.Up : throw new FormatException ();
				float x = float.Parse (w [3], CultureInfo.InvariantCulture), y = float.Parse (w [4], CultureInfo.InvariantCulture);
				OnView (w [1], 0, v => v.DispatchTouchEvent (MotionEvent.Obtain (Environment.TickCount64, action, x, y)));
				return true;
			}
			Error ("unknown command " + w [0]);
			return true;
		}

		// Runs an action on the N-th view with that id name in the foreground activity, if it can be seen.
		static void OnView (string idName, int index, Action<View> action)
		{
			Run (() => {
				var activity = Android.Host.Device.ForegroundActivity;
				int id = AppResources.Value ("Id", idName);
				var found = new List<View> ();
				if (activity != null && activity.ContentView != null && id != 0)
					Collect (activity.ContentView, id, found);
				if (index >= found.Count) {
					Error ("no view " + idName + (index > 0 ? " " + index : ""));
					return;
				}
				var v = found [index];
				if (Android.Host.Device.TopDialog != null) {
					Error ("a dialog is open");
					return;
				}
				for (var p = v; p != null; p = p.Parent)
					if (p.Visibility != ViewStates.Visible) {
						Error (idName + " is not visible");
						return;
					}
				for (var p = v; p.Parent != null; p = p.Parent)
					if (p.Parent is ViewSwitcher && ((ViewSwitcher)p.Parent).CurrentView != p) {
						Error (idName + " is not visible");
						return;
					}
				action (v);
			});
		}

		static void Collect (View v, int id, List<View> found)
		{
			if (v.Id == id)
				found.Add (v);
			var g = v as ViewGroup;
			if (g != null)
				foreach (var c in g.Children)
					Collect (c, id, found);
		}

		static void Screen ()
		{
			var activity = Android.Host.Device.ForegroundActivity;
			if (activity == null) {
				Android.Host.Device.Print ("SCREEN: none");
				return;
			}
			var lines = new List<string> { "SCREEN: " + activity.GetType ().Name };
			if (activity.ContentView != null)
				activity.ContentView.Describe (lines, "  ");
			var d = Android.Host.Device.TopDialog;
			if (d != null)
				lines.Add ("DIALOG: " + d.Describe ());
			foreach (var l in lines)
				Android.Host.Device.Print (l);
		}
	}
}
