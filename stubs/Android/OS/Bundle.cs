// Stand-in of the Android host (Mono.Android) for the AroundMe app: a key-value bundle and the OS version.
using System.Collections.Generic;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map;

		public Bundle ()
		{
			map = new Dictionary<string, object> ();
		}

		public Bundle (Bundle b)
		{
			map = new Dictionary<string, object> (b.map);
		}

		public ICollection<string> Keys { get { return map.Keys; } }

		internal void Put (string key, object value)
		{
			map [key] = value;
		}

		public object Get (string key)
		{
			object v;
			return map.TryGetValue (key, out v) ? v : null;
		}

		public string GetString (string key)
		{
			return Get (key) as string;
		}

		public int GetInt (string key, int defaultValue)
		{
			var v = Get (key);
			return v is int ? (int)v : defaultValue;
		}
	}

	public enum BuildVersionCodes
	{
		IceCreamSandwich = 14,
		Kitkat = 19,
		M = 23,
	}

	public static class Build
	{
		public static class VERSION
		{
			// The device runs Android 6.0.
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.M; } }
		}
	}

	/// <summary>
	/// Empty in this stub, unlike Android's Environment, which gives storage directories and their
	/// states.
	/// </summary>
	public static class Environment
	{
	}
}
