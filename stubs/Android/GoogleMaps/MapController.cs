// Stand-in of the Google Maps v1 add-on for the AroundMe app: moves and zooms a MapView at once (no animation).
using System;

namespace Android.GoogleMaps
{
	public class MapController : Java.Lang.Object
	{
		internal const int MinZoom = 1, MaxZoom = 19;
		readonly MapView map;

		internal MapController (MapView map)
		{
			this.map = map;
		}

		public void SetCenter (GeoPoint point)
		{
			map.SetCenter (point.LatitudeE6, point.LongitudeE6);
		}

		public void AnimateTo (GeoPoint point)
		{
			SetCenter (point);
		}

		public int SetZoom (int zoomLevel)
		{
			map.ZoomLevel = Math.Max (MinZoom, Math.Min (MaxZoom, zoomLevel));
			return map.ZoomLevel;
		}

		// The closest zoom at which both spans fit the view around the current centre.
		public void ZoomToSpan (int latSpanE6, int lonSpanE6)
		{
			int w = map.ViewWidth, h = map.ViewHeight;
			double centerLat = map.MapCenter.LatitudeE6 / 1E6;
			int zoom = MaxZoom;
			for (; zoom > MinZoom; zoom--) {
				double world = Projection.WorldSize (zoom);
				double needX = lonSpanE6 > 0 ? lonSpanE6 / 1E6 / 360 * world : 0;
				double needY = latSpanE6 > 0 ? Projection.WorldY (centerLat - latSpanE6 / 2E6, world) - Projection.WorldY (centerLat + latSpanE6 / 2E6, world) : 0;
				if (needX <= w && needY <= h)
					break;
			}
			map.ZoomLevel = zoom;
		}
	}
}
