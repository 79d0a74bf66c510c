// Stand-in of the Android host (Mono.Android) for the AroundMe app: image views.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Widget
{
	/// <summary>
	/// Image views keep only a drawable and size themselves to its intrinsic width and height.
	/// </summary>
	public class ImageView : Android.Views.View
	{
		public ImageView (Context context) : base (context)
		{
		}

		public ImageView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			var src = Attr (attrs, "src");
			if (src != null)
				Drawable = context.Resources.ResolveDrawable (src);
		}

		public Drawable Drawable { get; private set; }

		public void SetImageResource (int resId)
		{
			Drawable = Context.Resources.GetDrawable (resId);
		}

		public void SetImageBitmap (Bitmap bm)
		{
			Drawable = bm == null ? null : new BitmapDrawable (Context.Resources, bm);
		}

		public virtual void SetImageDrawable (Drawable drawable)
		{
			Drawable = drawable;
		}

		/// <summary>
		/// This stub ignores the scale type; on Android it changes how the image is fitted.
		/// </summary>
		public void SetScaleType (ScaleType scaleType)
		{
		}

		protected internal override void WrapSize (int parentWidth, int parentHeight, out int width, out int height)
		{
			var d = Drawable;
			if (d != null && d.IntrinsicWidth > 0) {
				width = d.IntrinsicWidth;
				height = d.IntrinsicHeight;
			} else
				width = height = 0;
		}

		protected internal override string DescribeDetails ()
		{
			var d = Drawable;
			return d == null ? null : "image=" + d;
		}

		public enum ScaleType
		{
			FitCenter = 3,
			CenterInside = 7,
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}
}
