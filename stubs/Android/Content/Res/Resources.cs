// Stand-in of the Android host (Mono.Android) for the AroundMe app: the app's strings, colours and drawables from its Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources ();
		const string AndroidNs = "http://schemas.android.com/apk/res/android";

		// values/*.xml: "string/name", "color/name", "drawable/name" -> text.
		Dictionary<string, string> values;

		Resources ()
		{
		}

		Dictionary<string, string> Values {
			get {
				lock (this) {
					if (values != null)
						return values;
					values = new Dictionary<string, string> ();
					var dir = Path.Combine (Device.ResourcesFolder, "values");
					if (Directory.Exists (dir))
						foreach (var file in Directory.GetFiles (dir, "*.xml").OrderBy (f => f))
							foreach (var e in XDocument.Load (file).Root.Elements ()) {
								var name = (string)e.Attribute ("name");
								var type = e.Name.LocalName == "item" ? (string)e.Attribute ("type") : e.Name.LocalName;
								if (name != null)
									values [type + "/" + name] = e.Value;
							}
					return values;
				}
			}
		}

		public string GetString (int id)
		{
			return StringNamed (NameOf ("String", id));
		}

		public Color GetColor (int id)
		{
			var name = AppResources.Name ("Color", id) ?? AppResources.Name ("Drawable", id);
			if (name == null)
				throw new NotFoundException ("Resource ID #0x" + id.ToString ("x"));
			return ColorNamed (name);
		}

		public Drawable GetDrawable (int id)
		{
			return DrawableNamed (NameOf ("Drawable", id));
		}

		static string NameOf (string kind, int id)
		{
			var name = AppResources.Name (kind, id);
			if (name == null)
				throw new NotFoundException ("Resource ID #0x" + id.ToString ("x"));
			return name;
		}

		string StringNamed (string name)
		{
			string text;
			if (!Values.TryGetValue ("string/" + name, out text))
				throw new NotFoundException ("String resource " + name);
			return Unescape (text);
		}

		// A string as aapt stores it: outer quotes dropped, \n \t \' \" \\ \@ decoded.
		static string Unescape (string s)
		{
			s = s.Trim ();
			if (s.Length >= 2 && s [0] == '"' && s [s.Length - 1] == '"')
				s = s.Substring (1, s.Length - 2);
			var sb = new System.Text.StringBuilder ();
			for (int i = 0; i < s.Length; i++) {
				if (s [i] == '\\' && i + 1 < s.Length) {
					char c = s [++i];
					sb.Append (c == 'n' ? '\n' : c == 't' ? '\t' : c);
				} else
					sb.Append (s [i]);
			}
			return sb.ToString ();
		}

		Color ColorNamed (string name)
		{
			string text;
			if (!Values.TryGetValue ("color/" + name, out text) && !Values.TryGetValue ("drawable/" + name, out text))
				throw new NotFoundException ("Color resource " + name);
			return ResolveColor (text.Trim ());
		}

		Drawable DrawableNamed (string name)
		{
			var dir = Path.Combine (Device.ResourcesFolder, "drawable");
			foreach (var ext in new [] { ".png", ".jpg", ".gif", ".xml" }) {
				var file = Path.Combine (dir, name + ext);
				if (!File.Exists (file))
					continue;
				var d = ext == ".xml" ? FromXml (XDocument.Load (file).Root) : new BitmapDrawable (this, BitmapFactory.DecodeFile (file));
				d.Source = "drawable/" + name;
				return d;
			}
			string text;
			if (Values.TryGetValue ("drawable/" + name, out text) || Values.TryGetValue ("color/" + name, out text))
				return new ColorDrawable (ResolveColor (text.Trim ())) { Source = "drawable/" + name };
			throw new NotFoundException ("Drawable resource " + name);
		}

		// A drawable XML: layer-list, shape, selector, bitmap, or an element pointing at another drawable.
		Drawable FromXml (XElement e)
		{
			var src = (string)e.Attribute (XName.Get ("drawable", AndroidNs)) ?? (string)e.Attribute (XName.Get ("src", AndroidNs));
			switch (e.Name.LocalName) {
			case "layer-list":
				return new LayerDrawable (e.Elements ().Select (FromXml).ToArray ());
			case "selector":
				var items = e.Elements ().ToList ();
				var plain = items.LastOrDefault (i => !i.Attributes ().Any (a => a.Name.LocalName.StartsWith ("state_"))) ?? items.FirstOrDefault ();
				return plain == null ? new ColorDrawable (Color.Transparent) : FromXml (plain);
			case "shape":
				var solid = e.Element (XName.Get ("solid", e.Name.NamespaceName)) ?? e.Elements ().FirstOrDefault (x => x.Name.LocalName == "solid");
				var color = solid == null ? null : (string)solid.Attribute (XName.Get ("color", AndroidNs));
				return new ColorDrawable (color == null ? Color.Transparent : ResolveColor (color));
			}
			if (src != null)
				return ResolveDrawable (src);
			var child = e.Elements ().FirstOrDefault ();
			return child != null ? FromXml (child) : new ColorDrawable (Color.Transparent);
		}

		// A layout attribute's text: "@string/x" or a literal.
		internal string ResolveString (string value)
		{
			if (value != null && value.StartsWith ("@string/"))
				return StringNamed (value.Substring (8));
			return value == null ? null : Unescape (value);
		}

		// A layout attribute's colour: "#hex", "@color/x", "@android:color/x".
		internal Color ResolveColor (string value)
		{
			if (value.StartsWith ("#")) {
				if (value.Length == 4 || value.Length == 5)
					value = "#" + string.Concat (value.Substring (1).Select (c => new string (c, 2)));
				return Color.ParseColor (value);
			}
			if (value.StartsWith ("@android:color/"))
				return value.EndsWith ("white") ? Color.White : value.EndsWith ("black") ? Color.Black : Color.Transparent;
			return ColorNamed (value.Substring (value.IndexOf ('/') + 1));
		}

		// A layout attribute's drawable: "@drawable/x", "@color/x", "#hex".
		internal Drawable ResolveDrawable (string value)
		{
			if (value.StartsWith ("@drawable/"))
				return DrawableNamed (value.Substring (10));
			if (value.StartsWith ("@android:drawable/"))
				return new ColorDrawable (Color.Transparent) { Source = value.Substring (1) };
			return new ColorDrawable (ResolveColor (value));
		}

		public class NotFoundException : Exception
		{
			public NotFoundException (string message) : base (message)
			{
			}
		}
	}
}
