// Stand-in of the Android host (Mono.Android) for the AroundMe app: drawables keep their size, bounds and tint; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public virtual int IntrinsicWidth { get { return -1; } }
		public virtual int IntrinsicHeight { get { return -1; } }
		public Rect Bounds { get; private set; } = new Rect ();

		// Where the drawable came from, for the device's screen command (e.g. "drawable/pin").
		internal string Source { get; set; }

		public void SetBounds (int left, int top, int right, int bottom)
		{
			Bounds = new Rect (left, top, right, bottom);
		}

		/// <summary>
		/// Draws nothing; in Android, Draw is abstract and each drawable paints itself on the
		/// canvas.
		/// </summary>
		public virtual void Draw (Canvas canvas)
		{
		}

		/// <summary>
		/// The filter is ignored here; in Android it tints what the drawable draws.
		/// </summary>
		public void SetColorFilter (Color color, PorterDuff.Mode mode)
		{
		}

		public void SetColorFilter (ColorFilter cf)
		{
		}

		/// <summary>
		/// Every drawable gets a copier here; Android's base Drawable returns null unless a
		/// subclass overrides it.
		/// </summary>
		public virtual ConstantState GetConstantState ()
		{
			return new Copier (this);
		}

		// A drawable like this one, sharing its content.
		protected internal abstract Drawable Copy ();

		public override string ToString ()
		{
			return Source ?? GetType ().Name;
		}

		public abstract class ConstantState : Java.Lang.Object
		{
			public abstract Drawable NewDrawable ();
		}

		sealed class Copier : ConstantState
		{
			readonly Drawable original;

			public Copier (Drawable original)
			{
				this.original = original;
			}

			public override Drawable NewDrawable ()
			{
				var d = original.Copy ();
				d.Source = original.Source;
				return d;
			}
		}
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable (Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public BitmapDrawable (Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; private set; }
		public override int IntrinsicWidth { get { return Bitmap == null ? -1 : Bitmap.Width; } }
		public override int IntrinsicHeight { get { return Bitmap == null ? -1 : Bitmap.Height; } }

		protected internal override Drawable Copy ()
		{
			return new BitmapDrawable (Bitmap);
		}

		public override string ToString ()
		{
			return Source ?? (Bitmap == null ? "bitmap none" : Bitmap.ToString ());
		}
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable (Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }

		protected internal override Drawable Copy ()
		{
			return new ColorDrawable (Color);
		}

		public override string ToString ()
		{
			return Source ?? "color " + Color;
		}
	}

	public class LayerDrawable : Drawable
	{
		readonly List<Drawable> layers;

		public LayerDrawable (Drawable[] layers)
		{
			this.layers = new List<Drawable> (layers);
		}

		public Drawable GetDrawable (int index)
		{
			return layers [index];
		}

		protected internal override Drawable Copy ()
		{
			return new LayerDrawable (layers.Select (l => l.GetConstantState ().NewDrawable ()).ToArray ());
		}
	}
}
