// Stand-in of the Android host (Mono.Android) for the AroundMe app: text views and buttons.
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Widget
{
	/// <summary>
	/// Text views keep only their text. SetTextColor is ignored, unlike Android, and the size comes
	/// from character count rather than measured glyphs.
	/// </summary>
	public class TextView : Android.Views.View
	{
		public TextView (Context context) : base (context)
		{
		}

		public TextView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Text = Attr (attrs, "text");
		}

		public string Text { get; set; }

		public void SetText (string text, BufferType type)
		{
			Text = text;
		}

		public void SetTextColor (Color color)
		{
		}

		// About 8dp a character, 24dp a line.
		protected internal override void WrapSize (int parentWidth, int parentHeight, out int width, out int height)
		{
			int chars = (Text ?? "").Length;
			int perLine = System.Math.Max (1, (int)(parentWidth / (8 * Android.Host.Device.Density)));
			width = (int)((chars + 2) * 8 * Android.Host.Device.Density);
			height = (int)((1 + chars / perLine) * 24 * Android.Host.Device.Density);
		}

		protected internal override string DescribeDetails ()
		{
			return "\"" + (Text ?? "") + "\"";
		}

		public enum BufferType
		{
			Normal = 0,
		}
	}

	public class Button : TextView
	{
		public Button (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}
}
