// Stand-in of the Android host (Mono.Android) for the AroundMe app: builds view trees from the app's layout files.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		LayoutInflater (Context context)
		{
			this.context = context;
		}

		public static LayoutInflater From (Context context)
		{
			return new LayoutInflater (context);
		}

		public View Inflate (int resource, ViewGroup root)
		{
			return Inflate (resource, root, root != null);
		}

		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			View view;
			if (resource == Android.Resource.Layout.SimpleSpinnerItem)
				view = new Android.Widget.TextView (context);
			else {
				var name = AppResources.Name ("Layout", resource);
				if (name == null)
					throw new Android.Content.Res.Resources.NotFoundException ("Resource ID #0x" + resource.ToString ("x"));
				var e = XDocument.Load (Path.Combine (Device.ResourcesFolder, "layout", name + ".axml")).Root;
				view = Create (e);
				var attrs = new ElementAttributes (e);
				// With no root the view still gets layout parameters from its own attributes;
				// Android leaves them unset then.
				view.LayoutParameters = root != null ? root.GenerateLayoutParams (attrs)
					: new ViewGroup.LayoutParams (View.Size (View.Attr (attrs, "layout_width")), View.Size (View.Attr (attrs, "layout_height")));
			}
			if (root != null && attachToRoot) {
				root.AddView (view);
				return root;
			}
			// The view is sized at once against the root or the screen; Android measures and lays
			// out only in a later layout pass.
			if (root != null)
				view.LayoutIn (root.Width, root.Height);
			else
				view.LayoutIn (Device.ScreenWidth, Device.ScreenHeight);
			return view;
		}

		View Create (XElement e)
		{
			var attrs = new ElementAttributes (e);
			View view;
			try {
				view = (View)Activator.CreateInstance (ViewType (e.Name.LocalName), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
					null, new object [] { context, attrs }, null);
			} catch (TargetInvocationException ex) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
				throw;
			}
			var group = view as ViewGroup;
			foreach (var child in e.Elements ()) {
				if (group == null)
					throw new InvalidOperationException (e.Name.LocalName + " can't hold child views");
				group.AddView (Create (child), group.GenerateLayoutParams (new ElementAttributes (child)));
			}
			return view;
		}

		// Widget names map to the host's classes, com.google.android.maps.MapView to the Maps stand-in, full names to app classes.
		static Type ViewType (string name)
		{
			if (name == "com.google.android.maps.MapView")
				return typeof (Android.GoogleMaps.MapView);
			if (name.Contains ("."))
				return Device.AppAssembly.GetType (name) ?? throw new InvalidOperationException ("Binary XML: Error inflating class " + name);
			foreach (var ns in new [] { "Android.Widget.", "Android.Views.", "Android.Webkit." }) {
				var t = typeof (View).Assembly.GetType (ns + name);
				if (t != null)
					return t;
			}
			throw new InvalidOperationException ("Binary XML: Error inflating class " + name);
		}

		sealed class ElementAttributes : IAttributeSet
		{
			readonly XElement element;

			public ElementAttributes (XElement element)
			{
				this.element = element;
			}

			public string GetAttributeValue (string namespaceUri, string attribute)
			{
				var a = element.Attribute (XName.Get (attribute, namespaceUri ?? ""));
				return a == null ? null : a.Value;
			}
		}
	}
}
