// Stand-in of the Android host for the AroundMe app: the phone's state and services that the host classes share.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo ("Device")]

namespace Android.Host
{
	public static class Device
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		static Thread uiThread;
		static int running;
		static Android.Locations.Location gpsFix;
		static readonly object printLock = new object ();

		// The app's data folder: database, preferences file, image cache.
		public static string DataFolder { get; set; }

		// The app assembly, whose AroundMe.Resource class gives the resource ids; layouts live beside it.
		static System.Reflection.Assembly appAssembly;

		public static System.Reflection.Assembly AppAssembly {
			get {
				if (appAssembly == null)
					foreach (var a in AppDomain.CurrentDomain.GetAssemblies ())
						if (a.GetType ("AroundMe.Resource") != null)
							appAssembly = a;
				return appAssembly;
			}
			set { appAssembly = value; }
		}

		public static string ResourcesFolder {
			get { return System.IO.Path.Combine (System.IO.Path.GetDirectoryName (AppAssembly.Location), "Resources"); }
		}

		public static int ScreenWidth = 480;
		public static int ScreenHeight = 800;
		public static float Density = 1.5f;

		public static bool NetworkOn = true;

		// The activities, bottom first; the last one is in the foreground.
		public static readonly List<Android.App.Activity> Activities = new List<Android.App.Activity> ();

		public static Android.App.Activity ForegroundActivity {
			get { lock (Activities) return Activities.Count == 0 ? null : Activities [Activities.Count - 1]; }
		}

		// Dialogs showing, the last one on top.
		public static readonly List<Android.App.Dialog> Dialogs = new List<Android.App.Dialog> ();

		public static Android.App.Dialog TopDialog {
			get { lock (Dialogs) return Dialogs.Count == 0 ? null : Dialogs [Dialogs.Count - 1]; }
		}

		// Raised when the last activity finishes.
		public static event Action Finished;

		// Raised (off the UI thread) when a UI action throws: the app has crashed.
		public static event Action<Exception> Crashed;

		public static Android.Locations.Location GpsFix {
			get { return gpsFix; }
			set {
				gpsFix = value;
				Post (() => {
					var h = GpsFixChanged;
					if (h != null)
						h (value);
				});
			}
		}

		// Raised on the UI thread each time the device gets a GPS fix.
		public static event Action<Android.Locations.Location> GpsFixChanged;

		public static bool IsUiThread {
			get { return Thread.CurrentThread == uiThread; }
		}

		public static void StartUiThread ()
		{
			uiThread = new Thread (() => {
				foreach (var a in queue.GetConsumingEnumerable ()) {
					try {
						a ();
					} catch (Exception e) {
						var h = Crashed;
						if (h != null)
							h (e);
						else
							throw;
					} finally {
						Interlocked.Decrement (ref running);
					}
				}
			});
			uiThread.Name = "main";
			uiThread.IsBackground = true;
			uiThread.Start ();
		}

		// Queues an action on the UI thread.
		public static void Post (Action a)
		{
			Interlocked.Increment (ref running);
			queue.Add (a);
		}

		// Runs an action inline when on the UI thread, else queues it.
		public static void RunOnUi (Action a)
		{
			if (IsUiThread)
				a ();
			else
				Post (a);
		}

		// Runs an action on the UI thread and waits for it (for the device's commands).
		public static void Invoke (Action a)
		{
			if (IsUiThread) {
				a ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						a ();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw (error);
		}

		// Actions queued or running on the UI thread.
		public static int PendingUiActions {
			get { return Volatile.Read (ref running); }
		}

		// One line of the device's output (toasts, dialogs, intents, screen); line breaks inside are written as \n.
		public static void Print (string line)
		{
			lock (printLock) {
				Console.Out.WriteLine (line.Replace ("\r", "").Replace ("\n", "\\n"));
				Console.Out.Flush ();
			}
		}

		internal static void OnFinished ()
		{
			var h = Finished;
			if (h != null)
				h ();
		}
	}
}
