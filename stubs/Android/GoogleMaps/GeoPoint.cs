// Stand-in of the Google Maps v1 add-on for the AroundMe app: a point in microdegrees.
namespace Android.GoogleMaps
{
	public class GeoPoint : Java.Lang.Object
	{
		public GeoPoint (int latitudeE6, int longitudeE6)
		{
			LatitudeE6 = latitudeE6;
			LongitudeE6 = longitudeE6;
		}

		public int LatitudeE6 { get; private set; }
		public int LongitudeE6 { get; private set; }

		public override string ToString ()
		{
			return string.Format (System.Globalization.CultureInfo.InvariantCulture, "{0:0.000000},{1:0.000000}", LatitudeE6 / 1E6, LongitudeE6 / 1E6);
		}
	}
}
