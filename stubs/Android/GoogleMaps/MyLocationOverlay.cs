// Stand-in of the Google Maps v1 add-on for the AroundMe app: the user's position on the map, fed by the device's GPS fix.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Locations;

namespace Android.GoogleMaps
{
	public class MyLocationOverlay : Overlay
	{
		readonly List<Action> onFirstFix = new List<Action> ();
		bool enabled;

		public MyLocationOverlay (Context context, MapView mapView)
		{
		}

		public Location LastFix { get; private set; }

		public GeoPoint MyLocation {
			get {
				var fix = LastFix;
				return fix == null ? null : new GeoPoint ((int)(fix.Latitude * 1E6), (int)(fix.Longitude * 1E6));
			}
		}

		// Starts following the device's fix, taking the one it already has.
		public bool EnableMyLocation ()
		{
			if (!enabled) {
				enabled = true;
				Device.GpsFixChanged += OnFix;
			}
			if (Device.GpsFix != null)
				OnFix (Device.GpsFix);
			return true;
		}

		public void DisableMyLocation ()
		{
			enabled = false;
			Device.GpsFixChanged -= OnFix;
		}

		// Runs the action now if there is a fix, else once at the first one.
		public bool RunOnFirstFix (Action action)
		{
			lock (onFirstFix) {
				if (LastFix == null) {
					onFirstFix.Add (action);
					return false;
				}
			}
			action ();
			return true;
		}

		void OnFix (Location fix)
		{
			Action[] actions;
			lock (onFirstFix) {
				LastFix = fix;
				actions = onFirstFix.ToArray ();
				onFirstFix.Clear ();
			}
			foreach (var a in actions)
				a ();
		}

		internal override void Describe (List<string> lines, string indent)
		{
			lines.Add (indent + "my location " + (MyLocation ?? (object)"none"));
		}
	}
}
