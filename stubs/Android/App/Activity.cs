// Stand-in of the Android host (Mono.Android) for the AroundMe app: activities and their lifecycle on the device's UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Activity : Context
	{
		View content;
		bool started, resumed, finishing;
		Activity caller;
		int requestCode = -1;
		Result resultCode = Result.Canceled;
		Intent resultData;
		readonly List<Action> pendingResults = new List<Action> ();
		readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog> ();

		// Lifecycle work waiting for the UI thread, in the order it was asked for.
		static readonly List<Action> transitions = new List<Action> ();

		public Intent Intent { get; set; }
		/// <summary>
		/// Setting this only stores the value in this stub, unlike Android, which changes the
		/// screen orientation.
		/// </summary>
		public ScreenOrientation RequestedOrientation { get; set; }

		public LayoutInflater LayoutInflater {
			get { return LayoutInflater.From (this); }
		}

		// The activity's content view, for the device's screen command.
		public View ContentView { get { return content; } }

		protected virtual void OnCreate (Bundle savedInstanceState) { }
		protected virtual void OnStart () { }
		protected virtual void OnRestart () { }
		protected virtual void OnResume () { }
		protected virtual void OnPause () { }
		protected virtual void OnStop () { }
		protected virtual void OnDestroy () { }
		protected virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }

		protected virtual Dialog OnCreateDialog (int id)
		{
			return null;
		}

		public virtual void OnBackPressed ()
		{
			Finish ();
		}

		public bool RequestWindowFeature (WindowFeatures featureId)
		{
			// Always returns true and ignores the feature in this stub, unlike Android, which
			// reports whether the feature is supported.
			return true;
		}

		public void SetContentView (int layoutResId)
		{
			SetContentView (LayoutInflater.Inflate (layoutResId, null, false));
		}

		public void SetContentView (View view)
		{
			content = view;
			view.LayoutIn (Device.ScreenWidth, Device.ScreenHeight);
		}

		public View FindViewById (int id)
		{
			return content == null ? null : content.FindViewById (id);
		}

		public T FindViewById<T> (int id) where T : View
		{
			return (T)FindViewById (id);
		}

		public void RunOnUiThread (Action action)
		{
			Device.RunOnUi (action);
		}

		public override void StartActivity (Intent intent)
		{
			Launch (intent, this, -1);
		}

		public void StartActivityForResult (Intent intent, int requestCode)
		{
			Launch (intent, this, requestCode);
		}

		public void SetResult (Result resultCode)
		{
			SetResult (resultCode, null);
		}

		public void SetResult (Result resultCode, Intent data)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		public void Finish ()
		{
			if (finishing)
				return;
			finishing = true;
			Schedule (() => Destroy (this));
		}

		// Shows the dialog made once by OnCreateDialog for this id.
		public void ShowDialog (int id)
		{
			Dialog d;
			if (!managedDialogs.TryGetValue (id, out d)) {
				d = OnCreateDialog (id);
				if (d == null)
					throw new ArgumentException ("Activity#onCreateDialog did not create a dialog for id " + id);
				managedDialogs [id] = d;
			}
			d.Show ();
		}

		// Starts the activity an intent names, or hands an outside app's intent to the device.
		internal static void Launch (Intent intent, Activity from, int requestCode)
		{
			// An intent with no component is only printed in this stub, unlike Android, which
			// resolves it to a matching activity or throws ActivityNotFoundException.
			if (intent.ComponentType == null)
				Device.Print ("INTENT: " + intent.Describe ());
			else
				Schedule (() => Create (intent, from, requestCode));
		}

		static void Schedule (Action transition)
		{
			lock (transitions)
				transitions.Add (transition);
			Device.Post (Settle);
		}

		// Runs the waiting lifecycle work, then resumes whatever ends on top.
		static void Settle ()
		{
			while (true) {
				Action next;
				lock (transitions) {
					if (transitions.Count == 0)
						break;
					next = transitions [0];
					transitions.RemoveAt (0);
				}
				next ();
			}
			var top = Device.ForegroundActivity;
			if (top == null) {
				Device.OnFinished ();
				return;
			}
			foreach (var a in Stack ().Where (a => a != top && a.started)) {
				if (a.resumed) {
					a.resumed = false;
					a.OnPause ();
				}
				a.started = false;
				a.OnStop ();
			}
			if (!top.started) {
				top.OnRestart ();
				top.started = true;
				top.OnStart ();
			}
			if (!top.resumed) {
				var results = top.pendingResults.ToList ();
				top.pendingResults.Clear ();
				foreach (var r in results)
					r ();
				// An activity that a result finished is not resumed; its destroy is on the way.
				if (top.finishing)
					return;
				top.resumed = true;
				top.OnResume ();
			}
		}

		static List<Activity> Stack ()
		{
			lock (Device.Activities)
				return Device.Activities.ToList ();
		}

		static void Create (Intent intent, Activity from, int requestCode)
		{
			var type = intent.ComponentType;
			var attr = type.GetCustomAttribute<ActivityAttribute> ();
			bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || (attr != null && attr.LaunchMode == LaunchMode.SingleTop);
			var stack = Stack ();
			if ((intent.Flags & ActivityFlags.ClearTop) != 0) {
				var existing = stack.LastOrDefault (a => a.GetType () == type && !a.finishing);
				if (existing != null) {
					foreach (var above in stack.Skip (stack.IndexOf (existing) + 1).Reverse ())
						Destroy (above);
					if (singleTop)
						return;
					Destroy (existing);
				}
			} else if (singleTop && stack.Count > 0 && stack.Last ().GetType () == type && !stack.Last ().finishing)
				return;

			var below = Device.ForegroundActivity;
			if (below != null && below.resumed) {
				below.resumed = false;
				below.OnPause ();
			}
			var activity = (Activity)Activator.CreateInstance (type, true);
			activity.Intent = intent;
			if (requestCode >= 0) {
				activity.caller = from;
				activity.requestCode = requestCode;
			}
			lock (Device.Activities)
				Device.Activities.Add (activity);
			activity.OnCreate (null);
			if (activity.finishing)
				return;
			activity.started = true;
			activity.OnStart ();
			// An activity that keeps no history goes once another stands on it.
			var belowAttr = below == null ? null : below.GetType ().GetCustomAttribute<ActivityAttribute> ();
			if (belowAttr != null && belowAttr.NoHistory)
				below.Finish ();
		}

		static void Destroy (Activity a)
		{
			lock (Device.Activities)
				if (!Device.Activities.Contains (a))
					return;
			a.finishing = true;
			if (a.resumed) {
				a.resumed = false;
				a.OnPause ();
			}
			if (a.started) {
				a.started = false;
				a.OnStop ();
			}
			foreach (var d in a.managedDialogs.Values)
				d.Dismiss ();
			a.OnDestroy ();
			lock (Device.Activities)
				Device.Activities.Remove (a);
			var c = a.caller;
			if (c != null) {
				int code = a.requestCode;
				var result = a.resultCode;
				var data = a.resultData;
				c.pendingResults.Add (() => c.OnActivityResult (code, result, data));
			}
		}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool NoHistory { get; set; }
	}
}
