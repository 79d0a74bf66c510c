// Stand-in of the Android host (Mono.Android) for the AroundMe app: java.util.Calendar in the device's time zone.
using System;

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		Locale ()
		{
		}

		public static Locale English { get; } = new Locale ();
	}

	public class Calendar : Java.Lang.Object
	{
		DateTime local;

		Calendar ()
		{
			local = DateTime.Now;
		}

		public static Calendar GetInstance (Locale locale)
		{
			return new Calendar ();
		}

		// month is 0-based; seconds and milliseconds stay as they were.
		public void Set (int year, int month, int date, int hourOfDay, int minute)
		{
			local = new DateTime (year, 1, 1, 0, 0, local.Second, local.Millisecond, DateTimeKind.Local)
				.AddMonths (month).AddDays (date - 1).AddHours (hourOfDay).AddMinutes (minute);
		}

		public long TimeInMillis {
			get { return new DateTimeOffset (local).ToUnixTimeMilliseconds (); }
		}
	}
}
