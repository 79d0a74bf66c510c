// Stand-in of the Android host for the AroundMe app: the app's resource ids, read by reflection on AroundMe.Resource.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Host
{
	public static class AppResources
	{
		static readonly object gate = new object ();
		// kind ("Id", "Layout", "Drawable", "String", "Color") -> name -> value, and back.
		static Dictionary<string, Dictionary<string, int>> values;
		static Dictionary<string, Dictionary<int, string>> names;
		// Ids written in layouts that the app's Resource class lacks get values of their own.
		static int nextId = 0x7f0f0000;

		static void Load ()
		{
			if (values != null)
				return;
			values = new Dictionary<string, Dictionary<string, int>> ();
			names = new Dictionary<string, Dictionary<int, string>> ();
			var asm = Device.AppAssembly;
			var res = asm == null ? null : asm.GetType ("AroundMe.Resource");
			if (res == null)
				return;
			foreach (var kind in res.GetNestedTypes ()) {
				var v = values [kind.Name] = new Dictionary<string, int> ();
				var n = names [kind.Name] = new Dictionary<int, string> ();
				foreach (var f in kind.GetFields (BindingFlags.Public | BindingFlags.Static).Where (f => f.FieldType == typeof (int))) {
					int value = (int)f.GetValue (null);
					v [f.Name] = value;
					n [value] = f.Name;
				}
			}
		}

		// The value of Resource.<kind>.<name>, or 0 when there is none.
		public static int Value (string kind, string name)
		{
			lock (gate) {
				Load ();
				Dictionary<string, int> v;
				int value;
				return values.TryGetValue (kind, out v) && v.TryGetValue (name, out value) ? value : 0;
			}
		}

		// The name of a resource value, or null.
		public static string Name (string kind, int value)
		{
			lock (gate) {
				Load ();
				Dictionary<int, string> n;
				string name;
				return names.TryGetValue (kind, out n) && n.TryGetValue (value, out name) ? name : null;
			}
		}

		// The id of a layout's "@+id/x" or "@id/x".
		public static int IdOf (string reference)
		{
			var name = reference.Substring (reference.IndexOf ('/') + 1);
			lock (gate) {
				Load ();
				if (!values.ContainsKey ("Id")) {
					values ["Id"] = new Dictionary<string, int> ();
					names ["Id"] = new Dictionary<int, string> ();
				}
				int id;
				if (!values ["Id"].TryGetValue (name, out id)) {
					id = nextId++;
					values ["Id"] [name] = id;
					names ["Id"] [id] = name;
				}
				return id;
			}
		}

		public static string IdName (int id)
		{
			return id == 0 ? null : Name ("Id", id);
		}
	}
}
