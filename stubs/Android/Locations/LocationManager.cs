// Stand-in of the Android host (Mono.Android) for the AroundMe app: delivers the device's GPS fix to listeners.
using System.Collections.Generic;
using Android.Host;
using Android.OS;

namespace Android.Locations
{
	public enum Availability
	{
	}

	public interface ILocationListener
	{
		void OnLocationChanged (Location location);
		void OnProviderDisabled (string provider);
		void OnProviderEnabled (string provider);
		void OnStatusChanged (string provider, Availability status, Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		class Request
		{
			public ILocationListener Listener;
			public string Provider;
			public float MinDistance;
			public Location LastSent;
		}

		readonly List<Request> requests = new List<Request> ();

		internal LocationManager ()
		{
			Device.GpsFixChanged += fix => {
				foreach (var r in Snapshot ())
					Deliver (r, fix);
			};
		}

		List<Request> Snapshot ()
		{
			lock (requests)
				return new List<Request> (requests);
		}

		// The listener hears the provider's fixes; the current fix comes at once (posted), as a fix would soon.
		public void RequestLocationUpdates (string provider, long minTime, float minDistance, ILocationListener listener)
		{
			// minTime is ignored here; Android treats it as the minimum time between updates.
			var r = new Request { Listener = listener, Provider = provider, MinDistance = minDistance };
			lock (requests) {
				requests.RemoveAll (x => x.Listener == listener && x.Provider == provider);
				requests.Add (r);
			}
			Device.Post (() => {
				var fix = Device.GpsFix;
				if (fix != null)
					Deliver (r, fix);
			});
		}

		public void RemoveUpdates (ILocationListener listener)
		{
			lock (requests)
				requests.RemoveAll (x => x.Listener == listener);
		}

		void Deliver (Request r, Location fix)
		{
			lock (requests)
				if (!requests.Contains (r))
					return;
			// Each request, even a network one, gets the GPS fix under its own provider name.
			var loc = new Location (fix) { Provider = r.Provider };
			if (r.LastSent != null && r.LastSent.DistanceTo (loc) < r.MinDistance)
				return;
			r.LastSent = loc;
			r.Listener.OnLocationChanged (loc);
		}
	}
}
