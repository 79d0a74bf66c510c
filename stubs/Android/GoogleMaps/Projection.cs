// Stand-in of the Google Maps v1 add-on for the AroundMe app: Mercator conversion between points and the map view's pixels.
using System;
using Android.Graphics;

namespace Android.GoogleMaps
{
	public class Projection : Java.Lang.Object
	{
		const double MaxLatitude = 85.05112878;
		readonly MapView map;

		internal Projection (MapView map)
		{
			this.map = map;
		}

		// Pixel size of the whole world at a zoom level (256-pixel tiles).
		internal static double WorldSize (int zoom)
		{
			return 256.0 * Math.Pow (2, zoom);
		}

		internal static double WorldX (double longitude, double world)
		{
			return (longitude + 180) / 360 * world;
		}

		internal static double WorldY (double latitude, double world)
		{
			double lat = Math.Max (-MaxLatitude, Math.Min (MaxLatitude, latitude)) * Math.PI / 180;
			return (0.5 - Math.Log (Math.Tan (Math.PI / 4 + lat / 2)) / (2 * Math.PI)) * world;
		}

		public Point ToPixels (GeoPoint point, Point outPoint)
		{
			double world = WorldSize (map.ZoomLevel);
			GeoPoint c = map.MapCenter;
			double x = WorldX (point.LongitudeE6 / 1E6, world) - WorldX (c.LongitudeE6 / 1E6, world) + map.ViewWidth / 2;
			double y = WorldY (point.LatitudeE6 / 1E6, world) - WorldY (c.LatitudeE6 / 1E6, world) + map.ViewHeight / 2;
			if (outPoint == null)
				outPoint = new Point ();
			outPoint.X = (int)Math.Round (x);
			outPoint.Y = (int)Math.Round (y);
			return outPoint;
		}

		public GeoPoint FromPixels (int x, int y)
		{
			double world = WorldSize (map.ZoomLevel);
			GeoPoint c = map.MapCenter;
			double wx = x - map.ViewWidth / 2 + WorldX (c.LongitudeE6 / 1E6, world);
			double wy = y - map.ViewHeight / 2 + WorldY (c.LatitudeE6 / 1E6, world);
			double lon = wx / world * 360 - 180;
			double lat = Math.Atan (Math.Sinh (Math.PI * (1 - 2 * wy / world))) * 180 / Math.PI;
			return new GeoPoint ((int)Math.Round (lat * 1E6), (int)Math.Round (lon * 1E6));
		}
	}
}
