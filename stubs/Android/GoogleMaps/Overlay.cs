// Stand-in of the Google Maps v1 add-on for the AroundMe app: a layer drawn over the map (nothing is drawn).
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;

namespace Android.GoogleMaps
{
	public abstract class Overlay : Java.Lang.Object
	{
		public virtual void Draw (Canvas canvas, MapView mapView, bool shadow)
		{
		}

		public virtual bool Draw (Canvas canvas, MapView mapView, bool shadow, long when)
		{
			Draw (canvas, mapView, shadow);
			return false;
		}

		public virtual bool OnTap (GeoPoint p, MapView mapView)
		{
			return false;
		}

		public virtual bool OnTouchEvent (MotionEvent e, MapView mapView)
		{
			return false;
		}

		// What the device's screen shows of this overlay, one line each.
		internal virtual void Describe (List<string> lines, string indent)
		{
		}
	}
}
