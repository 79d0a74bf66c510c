// Stand-in of the Google Maps v1 add-on for the AroundMe app: an overlay of markers the subclass supplies.
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.GoogleMaps
{
	public abstract class ItemizedOverlay : Overlay
	{
		readonly Drawable defaultMarker;
		OverlayItem[] items = new OverlayItem[0];
		GeoPoint center = new GeoPoint (0, 0);

		protected ItemizedOverlay (Drawable defaultMarker)
		{
			this.defaultMarker = defaultMarker;
		}

		public abstract int Size ();

		protected abstract Java.Lang.Object CreateItem (int i);

		public virtual GeoPoint Center {
			get { return center; }
		}

		public int LatSpanE6 { get; private set; }
		public int LonSpanE6 { get; private set; }

		// The items as of the last Populate: the ones the map shows and taps.
		internal OverlayItem[] Items {
			get { return items; }
		}

		// Anchors the marker's bottom centre on the item's point.
		protected static Drawable BoundCenterBottom (Drawable marker)
		{
			int w = marker.IntrinsicWidth, h = marker.IntrinsicHeight;
			marker.SetBounds (-w / 2, 1 - h, w - w / 2, 1);
			return marker;
		}

		protected void Populate ()
		{
			int n = Size ();
			var list = new OverlayItem[n];
			int minLat = 90000000, maxLat = -90000000, minLon = 180000000, maxLon = -180000000;
			for (int i = 0; i < n; i++) {
				var item = (OverlayItem)CreateItem (i);
				list [i] = item;
				minLat = System.Math.Min (minLat, item.Point.LatitudeE6);
				maxLat = System.Math.Max (maxLat, item.Point.LatitudeE6);
				minLon = System.Math.Min (minLon, item.Point.LongitudeE6);
				maxLon = System.Math.Max (maxLon, item.Point.LongitudeE6);
			}
			items = list;
			LatSpanE6 = maxLat - minLat;
			LonSpanE6 = maxLon - minLon;
			center = new GeoPoint ((minLat + maxLat) / 2, (minLon + maxLon) / 2);
		}

		// hitX and hitY are relative to the item's point.
		protected bool HitTest (OverlayItem item, Drawable marker, int hitX, int hitY)
		{
			return marker.Bounds.Contains (hitX, hitY);
		}

		internal Drawable MarkerOf (OverlayItem item)
		{
			return item.Marker ?? defaultMarker;
		}

		// Finds the topmost item under the tapped point and hands its index to OnTap(int).
		public override bool OnTap (GeoPoint p, MapView mapView)
		{
			var projection = mapView.Projection;
			Point tap = projection.ToPixels (p, null);
			var list = items;
			for (int i = list.Length - 1; i >= 0; i--) {
				Point at = projection.ToPixels (list [i].Point, null);
				if (HitTest (list [i], MarkerOf (list [i]), tap.X - at.X, tap.Y - at.Y))
					return OnTap (i);
			}
			return false;
		}

		protected virtual bool OnTap (int index)
		{
			return false;
		}

		internal override void Describe (List<string> lines, string indent)
		{
			var list = items;
			for (int i = 0; i < list.Length; i++)
				lines.Add (string.Format ("{0}item {1} \"{2}\" {3}", indent, i, list [i].Title, list [i].Point));
		}
	}
}
