// Stand-in of the Android host (Mono.Android) for the AroundMe app: an intent to start an activity or an outside app.
using System;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		SingleTop = 0x20000000,
		ClearTop = 0x04000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionEdit = "android.intent.action.EDIT";

		Bundle extras;

		public Intent ()
		{
		}

		/// <summary>
		/// The package context is ignored; Android takes the component's package name from it,
		/// while here only the activity type is kept.
		/// </summary>
		public Intent (Context packageContext, Type type)
		{
			ComponentType = type;
		}

		public Intent (string action)
		{
			Action = action;
		}

		public Intent (string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; set; }

		// The app's activity class this intent names, or null for an outside app.
		public Type ComponentType { get; private set; }

		public Bundle Extras { get { return extras == null ? null : new Bundle (extras); } }

		Bundle Put (string name, object value)
		{
			if (extras == null)
				extras = new Bundle ();
			extras.Put (name, value);
			return extras;
		}

		public Intent PutExtra (string name, string value) { Put (name, value); return this; }
		public Intent PutExtra (string name, int value) { Put (name, value); return this; }
		public Intent PutExtra (string name, long value) { Put (name, value); return this; }

		public string GetStringExtra (string name)
		{
			return extras == null ? null : extras.GetString (name);
		}

		public int GetIntExtra (string name, int defaultValue)
		{
			return extras == null ? defaultValue : extras.GetInt (name, defaultValue);
		}

		public Intent AddFlags (ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetData (Android.Net.Uri data)
		{
			Data = data;
			Type = null;
			return this;
		}

		public Intent SetType (string type)
		{
			Type = type;
			Data = null;
			return this;
		}

		// The device's INTENT line.
		internal string Describe ()
		{
			return string.Format ("action={0} data={1} type={2} extras={3}", Action, Data, Type,
				extras == null ? "" : string.Join (", ", extras.Keys.OrderBy (k => k, StringComparer.Ordinal).Select (k => k + "=" + extras.Get (k))));
		}
	}
}
