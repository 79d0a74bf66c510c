// Stand-in of the Android host (Mono.Android) for the AroundMe app: the base of every view.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public class View : Java.Lang.Object
	{
		internal const string AndroidNs = "http://schemas.android.com/apk/res/android";

		public event EventHandler Click;
		IOnClickListener clickListener;

		public View (Context context)
		{
			Context = context;
			Enabled = true;
		}

		public View (Context context, IAttributeSet attrs) : this (context)
		{
			if (attrs == null)
				return;
			// Only id, visibility and background are read here; Android's View also reads padding,
			// clickable, enabled and many other attributes.
			string v;
			if ((v = Attr (attrs, "id")) != null)
				Id = AppResources.IdOf (v);
			if ((v = Attr (attrs, "visibility")) != null)
				Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if ((v = Attr (attrs, "background")) != null)
				Background = context.Resources.ResolveDrawable (v);
		}

		// An android: attribute of a layout element, or null.
		protected internal static string Attr (IAttributeSet attrs, string name)
		{
			return attrs == null ? null : attrs.GetAttributeValue (AndroidNs, name);
		}

		// A layout size in pixels: match_parent/fill_parent -1, wrap_content -2, dp and sp scaled by the density.
		protected internal static int Size (string v)
		{
			if (v == null || v == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (v == "fill_parent" || v == "match_parent")
				return ViewGroup.LayoutParams.MatchParent;
			var num = v.TrimEnd ('d', 'i', 'p', 's', 'x');
			float f;
			if (!float.TryParse (num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
				return ViewGroup.LayoutParams.WrapContent;
			// sp is scaled by Density like dp, so 10sp gives 15 pixels at density 1.5; Android
			// scales sp by the user's font scale as well.
			return v.EndsWith ("px") ? (int)f : (int)(f * Device.Density + 0.5f);
		}

		public Context Context { get; private set; }
		/// <summary>
		/// Starts at 0 here; Android views start at NO_ID, which is -1.
		/// </summary>
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public virtual bool Enabled { get; set; }
		public bool Clickable { get; set; }
		public ViewStates Visibility { get; set; }
		public Drawable Background { get; set; }
		public ViewGroup Parent { get; internal set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int MeasuredWidth { get { return Width; } }
		public int MeasuredHeight { get { return Height; } }
		public int MinimumHeight { get; private set; }

		ViewGroup.LayoutParams layoutParameters;

		public ViewGroup.LayoutParams LayoutParameters {
			get { return layoutParameters; }
			set {
				layoutParameters = value;
				if (Parent != null)
					LayoutIn (Parent.Width, Parent.Height);
			}
		}

		public void SetBackgroundColor (Color color)
		{
			Background = new ColorDrawable (color);
		}

		public void SetPadding (int left, int top, int right, int bottom)
		{
		}

		public void SetMinimumHeight (int minHeight)
		{
			MinimumHeight = minHeight;
			if (Height < minHeight)
				Height = minHeight;
		}

		public void SetFadingEdgeLength (int length)
		{
		}

		public void Invalidate ()
		{
		}

		public void SetOnClickListener (IOnClickListener l)
		{
			clickListener = l;
		}

		bool HasClickHandlers {
			get { return Click != null || clickListener != null; }
		}

		// Runs the click handlers synchronously, enabled or not, as Android does.
		public virtual bool PerformClick ()
		{
			if (!HasClickHandlers)
				return false;
			if (clickListener != null)
				clickListener.OnClick (this);
			var h = Click;
			if (h != null)
				h (this, EventArgs.Empty);
			return true;
		}

		// The device's touch input enters here.
		public virtual bool DispatchTouchEvent (MotionEvent e)
		{
			return OnTouchEvent (e);
		}

		public virtual bool OnTouchEvent (MotionEvent e)
		{
			// Any Up event clicks an enabled view, with no Down needed; Android clicks only when
			// the press began on the view and stayed within it.
			if (Enabled && e.Action == MotionEventActions.Up)
				return PerformClick ();
			return Clickable || HasClickHandlers;
		}

		public View FindViewById (int id)
		{
			return FindViewTraversal (id);
		}

		public T FindViewById<T> (int id) where T : View
		{
			return (T)FindViewTraversal (id);
		}

		protected internal virtual View FindViewTraversal (int id)
		{
			return id == Id ? this : null;
		}

		public static View Inflate (Context context, int resource, ViewGroup root)
		{
			return LayoutInflater.From (context).Inflate (resource, root);
		}

		// Gives this view (and its children) a size against its parent's size, from its layout parameters.
		internal void LayoutIn (int parentWidth, int parentHeight)
		{
			var lp = layoutParameters;
			int w = lp == null ? ViewGroup.LayoutParams.WrapContent : lp.Width;
			int h = lp == null ? ViewGroup.LayoutParams.WrapContent : lp.Height;
			int ww = 0, wh = 0;
			if (w == ViewGroup.LayoutParams.WrapContent || h == ViewGroup.LayoutParams.WrapContent)
				WrapSize (parentWidth, parentHeight, out ww, out wh);
			SetFrame (Dimension (w, parentWidth, ww), Dimension (h, parentHeight, wh));
		}

		internal void SetFrame (int width, int height)
		{
			Width = width;
			Height = Math.Max (MinimumHeight, height);
			OnLayoutChildren ();
		}

		static int Dimension (int spec, int parent, int wrap)
		{
			if (spec == ViewGroup.LayoutParams.MatchParent)
				return parent;
			if (spec == ViewGroup.LayoutParams.WrapContent)
				return Math.Min (parent, wrap);
			return spec;
		}

		// The size of this view's content when it wraps it.
		protected internal virtual void WrapSize (int parentWidth, int parentHeight, out int width, out int height)
		{
			// Wrapping views without an override are 48 dp square, 72 pixels at density 1.5;
			// Android measures the view instead.
			width = height = (int)(48 * Device.Density);
		}

		internal virtual void OnLayoutChildren ()
		{
		}

		// The device's screen command: this view's line, then (for groups) its visible children.
		public virtual void Describe (List<string> lines, string indent)
		{
			lines.Add (DescribeLine (indent));
		}

		// "indent idname Class details [disabled]".
		protected internal string DescribeLine (string indent)
		{
			var name = AppResources.IdName (Id);
			var line = indent + (name != null ? name + " " : "") + GetType ().Name;
			var details = DescribeDetails ();
			if (!string.IsNullOrEmpty (details))
				line += " " + details;
			if (!Enabled)
				line += " [disabled]";
			return line;
		}

		protected internal virtual string DescribeDetails ()
		{
			return null;
		}

		public interface IOnClickListener
		{
			void OnClick (View v);
		}

		public interface IOnTouchListener
		{
			bool OnTouch (View v, MotionEvent e);
		}
	}
}
