// Stand-in of the Android host (Mono.Android) for the AroundMe app: shared preferences kept in a file in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		static SharedPreferences instance;

		public static ISharedPreferences GetDefaultSharedPreferences (Context context)
		{
			lock (typeof (PreferenceManager)) {
				var file = Path.Combine (Device.DataFolder, "shared_prefs.xml");
				if (instance == null || instance.File != file)
					instance = new SharedPreferences (file);
				return instance;
			}
		}

		sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
		{
			internal readonly string File;
			readonly Dictionary<string, string> values = new Dictionary<string, string> ();

			public SharedPreferences (string file)
			{
				File = file;
				// Only string entries are read back; Android's file can also hold int, long,
				// float, boolean and set entries.
				if (System.IO.File.Exists (file))
					foreach (var e in XDocument.Load (file).Root.Elements ("string"))
						values [(string)e.Attribute ("name")] = e.Value;
			}

			public string GetString (string key, string defValue)
			{
				lock (values) {
					string v;
					return values.TryGetValue (key, out v) ? v : defValue;
				}
			}

			public ISharedPreferencesEditor Edit ()
			{
				return new Editor (this);
			}

			internal void Apply (Dictionary<string, string> changes)
			{
				lock (values) {
					foreach (var c in changes)
						values [c.Key] = c.Value;
					Directory.CreateDirectory (Path.GetDirectoryName (File));
					new XDocument (new XElement ("map", values.Select (v => new XElement ("string", new XAttribute ("name", v.Key), v.Value)))).Save (File);
				}
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, string> changes = new Dictionary<string, string> ();

			public Editor (SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			public ISharedPreferencesEditor PutString (string key, string value)
			{
				// A null value stays stored under the key; in Android, putting null removes the
				// key.
				changes [key] = value;
				return this;
			}

			public bool Commit ()
			{
				prefs.Apply (changes);
				return true;
			}
		}
	}
}

namespace Android.Content
{
	public interface ISharedPreferences : System.IDisposable
	{
		string GetString (string key, string defValue);
		ISharedPreferencesEditor Edit ();
	}

	public interface ISharedPreferencesEditor : System.IDisposable
	{
		ISharedPreferencesEditor PutString (string key, string value);
		bool Commit ();
	}
}
