// Stand-in of the Google Maps v1 add-on for the AroundMe app: one marker of an ItemizedOverlay.
using Android.Graphics.Drawables;

namespace Android.GoogleMaps
{
	public class OverlayItem : Java.Lang.Object
	{
		public OverlayItem (GeoPoint point, string title, string snippet)
		{
			Point = point;
			Title = title;
			Snippet = snippet;
		}

		public GeoPoint Point { get; private set; }
		public string Title { get; private set; }
		public string Snippet { get; private set; }

		// The item's own marker, or null for the overlay's default one.
		internal Drawable Marker { get; private set; }

		public void SetMarker (Drawable marker)
		{
			Marker = marker;
		}
	}
}
