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
			return text;
		}

		Color ColorNamed (string name)
		{
			string text;
			if (!Values.TryGetValue ("color/" + name, out text))
				throw new NotFoundException ("Color resource " + name);
			return Color.ParseColor (text.Trim ());
		}

		// A PNG, or a drawable XML.
		Drawable DrawableNamed (string name)
		{
			// Only the plain drawable folder is read, with none of the density or other qualified
			// folders that Android chooses among.
			var file = Path.Combine (Device.ResourcesFolder, "drawable", name + ".png");
			Drawable d;
			if (File.Exists (file))
				d = new BitmapDrawable (this, BitmapFactory.DecodeFile (file));
			else if (File.Exists (file = Path.ChangeExtension (file, ".xml")))
				d = FromXml (XDocument.Load (file).Root);
			else
				throw new NotFoundException ("Drawable resource " + name);
			d.Source = "drawable/" + name;
			return d;
		}

		// A drawable XML: a layer-list of items, each holding a shape filled with a solid colour.
		Drawable FromXml (XElement e)
		{
			switch (e.Name.LocalName) {
			case "layer-list":
				return new LayerDrawable (e.Elements ().Select (FromXml).ToArray ());
			// Only the solid colour of a shape is kept, so the corners, strokes, gradients and
			// sizes that Android's shape drawable honours are dropped.
			case "shape":
				var solid = e.Elements ().First (x => x.Name.LocalName == "solid");
				return new ColorDrawable (Color.ParseColor ((string)solid.Attribute (XName.Get ("color", AndroidNs))));
			}
			return FromXml (e.Elements ().First ());
		}

		// A layout attribute's drawable: "@drawable/x".
		internal Drawable ResolveDrawable (string value)
		{
			return DrawableNamed (value.Substring (value.IndexOf ('/') + 1));
		}

		public class NotFoundException : Exception
		{
			public NotFoundException (string message) : base (message)
			{
			}
		}
	}
}
