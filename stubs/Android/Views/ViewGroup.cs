// Stand-in of the Android host (Mono.Android) for the AroundMe app: a view holding child views.
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public abstract class ViewGroup : View
	{
		readonly List<View> children = new List<View> ();

		protected ViewGroup (Context context) : base (context)
		{
		}

		protected ViewGroup (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public int ChildCount {
			get { lock (children) return children.Count; }
		}

		public View GetChildAt (int index)
		{
			lock (children)
				return index >= 0 && index < children.Count ? children [index] : null;
		}

		// A copy of the children, safe to walk while other threads change them.
		internal List<View> Children {
			get { lock (children) return new List<View> (children); }
		}

		public void AddView (View child)
		{
			AddView (child, child.LayoutParameters);
		}

		public void AddView (View child, LayoutParams parameters)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException ("The specified child already has a parent.");
			lock (children)
				children.Add (child);
			child.Parent = this;
			child.LayoutParameters = parameters == null ? GenerateLayoutParams (LayoutParams.WrapContent, LayoutParams.WrapContent)
				: CheckLayoutParams (parameters) ? parameters : GenerateLayoutParams (parameters.Width, parameters.Height);
		}

		public virtual void RemoveView (View view)
		{
			bool removed;
			lock (children)
				removed = children.Remove (view);
			if (removed)
				view.Parent = null;
		}

		public virtual void RemoveAllViews ()
		{
			List<View> old;
			lock (children) {
				old = new List<View> (children);
				children.Clear ();
			}
			foreach (var v in old)
				v.Parent = null;
		}

		public void RemoveAllViewsInLayout ()
		{
			RemoveAllViews ();
		}

		// The layout parameters type this group gives its children.
		protected internal virtual bool CheckLayoutParams (LayoutParams p)
		{
			return p != null;
		}

		protected internal virtual LayoutParams GenerateLayoutParams (int width, int height)
		{
			return new LayoutParams (width, height);
		}

		// The layout parameters of a child element in a layout file.
		protected internal virtual LayoutParams GenerateLayoutParams (IAttributeSet attrs)
		{
			return GenerateLayoutParams (Size (Attr (attrs, "layout_width")), Size (Attr (attrs, "layout_height")));
		}

		protected internal override View FindViewTraversal (int id)
		{
			if (id == Id)
				return this;
			foreach (var c in Children) {
				var v = c.FindViewTraversal (id);
				if (v != null)
					return v;
			}
			return null;
		}

		// A group wraps its children: the largest of them, or (stacked) their sum along the stacking axis.
		protected internal override void WrapSize (int parentWidth, int parentHeight, out int width, out int height)
		{
			bool vertical;
			bool stacked = Stacks (out vertical);
			width = height = 0;
			foreach (var c in Children) {
				if (c.Visibility == ViewStates.Gone)
					continue;
				c.LayoutIn (parentWidth, parentHeight);
				width = stacked && !vertical ? width + c.Width : System.Math.Max (width, c.Width);
				height = stacked && vertical ? height + c.Height : System.Math.Max (height, c.Height);
			}
		}

		// True for a group that stacks its children (vertically or not).
		internal virtual bool Stacks (out bool vertical)
		{
			vertical = false;
			return false;
		}

		internal override void OnLayoutChildren ()
		{
			foreach (var c in Children)
				c.LayoutIn (Width, Height);
		}

		public override void Describe (List<string> lines, string indent)
		{
			lines.Add (DescribeLine (indent));
			foreach (var c in Children)
				if (c.Visibility == ViewStates.Visible)
					c.Describe (lines, indent + "  ");
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams (int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams (int width, int height) : base (width, height)
			{
			}

			// No view is placed by its margins.
			public void SetMargins (int left, int top, int right, int bottom)
			{
			}
		}
	}
}
