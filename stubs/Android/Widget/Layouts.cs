// Stand-in of the Android host (Mono.Android) for the AroundMe app: layout containers.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// These containers place children by size alone. RelativeLayout applies no relative rules,
	/// unlike Android. LinearLayout sums its children along its axis, then grows weighted children
	/// by their share of the space left.
	/// </summary>
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		protected internal override bool CheckLayoutParams (ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams (int width, int height)
		{
			return new LayoutParams (width, height);
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height)
			{
			}
		}
	}

	public class LinearLayout : ViewGroup
	{
		bool vertical;

		public LinearLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			vertical = Attr (attrs, "orientation") == "vertical";
		}

		internal override bool Stacks (out bool vertical)
		{
			vertical = this.vertical;
			return true;
		}

		protected internal override bool CheckLayoutParams (ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams (int width, int height)
		{
			return new LayoutParams (width, height);
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams (IAttributeSet attrs)
		{
			var p = (LayoutParams)base.GenerateLayoutParams (attrs);
			float weight;
			if (float.TryParse (Attr (attrs, "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out weight))
				p.Weight = weight;
			return p;
		}

		// Children with a weight share the room the others leave along the stacking axis.
		internal override void OnLayoutChildren ()
		{
			base.OnLayoutChildren ();
			var shown = Children.FindAll (c => c.Visibility != ViewStates.Gone);
			float total = 0;
			int used = 0;
			foreach (var c in shown) {
				var lp = c.LayoutParameters as LayoutParams;
				if (lp != null)
					total += lp.Weight;
				used += vertical ? c.Height : c.Width;
			}
			if (total <= 0)
				return;
			int room = System.Math.Max (0, (vertical ? Height : Width) - used);
			foreach (var c in shown) {
				var lp = c.LayoutParameters as LayoutParams;
				if (lp == null || lp.Weight <= 0)
					continue;
				// With 100 px left and weights 1 and 3, the children grow by 25 and 75.
				int share = (int)(room * lp.Weight / total);
				c.SetFrame (vertical ? c.Width : c.Width + share, vertical ? c.Height + share : c.Height);
			}
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height)
			{
			}

			public float Weight { get; set; }
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}
}
