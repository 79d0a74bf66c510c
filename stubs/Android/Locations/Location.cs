// Stand-in of the Android host (Mono.Android) for the AroundMe app: a position fix and distances on the WGS84 ellipsoid.
using System;

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location (string provider)
		{
			Provider = provider;
		}

		/// <summary>
		/// Copies only provider, latitude and longitude; Android's copy constructor also copies
		/// time, accuracy, altitude, speed and bearing.
		/// </summary>
		public Location (Location other) : this (other.Provider)
		{
			Latitude = other.Latitude;
			Longitude = other.Longitude;
		}

		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }

		public float DistanceTo (Location dest)
		{
			var results = new float [1];
			DistanceBetween (Latitude, Longitude, dest.Latitude, dest.Longitude, results);
			return results [0];
		}

		// Metres between two points by the Vincenty inverse formula on WGS84, in results[0].
		public static void DistanceBetween (double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
		{
			if (results == null || results.Length < 1)
				throw new ArgumentException ("results is null or has length < 1");
			const double a = 6378137.0, b = 6356752.3142, f = (a - b) / a;
			double phi1 = ToRad (startLatitude), phi2 = ToRad (endLatitude);
			double L = ToRad (endLongitude) - ToRad (startLongitude);
			double U1 = Math.Atan ((1 - f) * Math.Tan (phi1)), U2 = Math.Atan ((1 - f) * Math.Tan (phi2));
			double sinU1 = Math.Sin (U1), cosU1 = Math.Cos (U1), sinU2 = Math.Sin (U2), cosU2 = Math.Cos (U2);
			double lambda = L, sinSigma = 0, cosSigma = 1, sigma = 0, cosSqAlpha = 1, cos2SigmaM = 0;
			for (int i = 0; i < 20; i++) {
				double sinLambda = Math.Sin (lambda), cosLambda = Math.Cos (lambda);
				double t1 = cosU2 * sinLambda, t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
				sinSigma = Math.Sqrt (t1 * t1 + t2 * t2);
				if (sinSigma == 0)
					break;
				cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
				sigma = Math.Atan2 (sinSigma, cosSigma);
				double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
				cosSqAlpha = 1 - sinAlpha * sinAlpha;
				cos2SigmaM = cosSqAlpha == 0 ? 0 : cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha;
				double C = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
				double previous = lambda;
				lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
				if (Math.Abs (lambda - previous) < 1e-12)
					break;
			}
			double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
			double A = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
			double B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
			double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
				- B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
			// Only results[0] is written; Android also puts the initial and final bearings in
			// results[1] and results[2] when the array has room.
			results [0] = (float)(b * A * (sigma - deltaSigma));
		}

		static double ToRad (double deg)
		{
			return deg * Math.PI / 180.0;
		}

		public override string ToString ()
		{
			return string.Format (System.Globalization.CultureInfo.InvariantCulture, "Location[{0} {1:F6},{2:F6}]", Provider, Latitude, Longitude);
		}
	}

	public class Address : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}
