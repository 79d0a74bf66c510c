// Stand-in of the Android host (Mono.Android) for the AroundMe app: the log, written to stderr.
using System;

namespace Android.Util
{
	public static class Log
	{
		static readonly object gate = new object ();

		public static int Debug (string tag, string msg) { return Write ("D", tag, msg); }
		public static int Info (string tag, string msg) { return Write ("I", tag, msg); }
		public static int Error (string tag, string msg) { return Write ("E", tag, msg); }

		static int Write (string level, string tag, string msg)
		{
			lock (gate)
				Console.Error.WriteLine ("{0}/{1}: {2}", level, tag, msg);
			return 0;
		}
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; internal set; }
		public int WidthPixels { get; internal set; }
		public int HeightPixels { get; internal set; }
	}
}
