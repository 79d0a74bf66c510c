// Stand-in of the Android host (Mono.Android) for the AroundMe app: what activities and the application share.
using System;
using Android.Host;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";
		public const string LocationService = "location";
		public const string WindowService = "window";

		static readonly Android.Locations.LocationManager locationManager = new Android.Locations.LocationManager ();
		static readonly Android.Net.ConnectivityManager connectivityManager = new Android.Net.ConnectivityManager ();
		static readonly Android.Views.WindowManager windowManager = new Android.Views.WindowManager ();

		public virtual Res.Resources Resources {
			get { return Res.Resources.Instance; }
		}

		// The app's private files folder: the device's data folder.
		public Java.IO.File FilesDir {
			get {
				System.IO.Directory.CreateDirectory (Device.DataFolder);
				return new Java.IO.File (Device.DataFolder);
			}
		}

		public virtual Java.Lang.Object GetSystemService (string name)
		{
			switch (name) {
			case LocationService:
				return locationManager;
			case ConnectivityService:
				return connectivityManager;
			case WindowService:
				return windowManager;
			}
			return null;
		}

		/// <summary>
		/// This launches without checking the intent's flags, where Android expects the new-task
		/// flag when a context that is not an activity starts one.
		/// </summary>
		public virtual void StartActivity (Intent intent)
		{
			Android.App.Activity.Launch (intent, null, -1);
		}

		public void StartActivity (Type type)
		{
			StartActivity (new Intent (this, type));
		}
	}
}
