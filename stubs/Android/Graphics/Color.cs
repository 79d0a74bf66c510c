// Stand-in of the Android host (Mono.Android) for the AroundMe app: an ARGB colour.
using System;
using System.Globalization;

namespace Android.Graphics
{
	public struct Color
	{
		readonly uint argb;

		public Color (int argb)
		{
			this.argb = (uint)argb;
		}

		public static Color White { get { return new Color (unchecked((int)0xFFFFFFFF)); } }
		public static Color Black { get { return new Color (unchecked((int)0xFF000000)); } }

		// Parses #RRGGBB or #AARRGGBB; anything else is an error, as on Android.
		public static Color ParseColor (string colorString)
		{
			uint v;
			// Colour names such as "red", which Android's ParseColor also accepts, throw here.
			if (colorString == null || colorString.Length < 1 || colorString [0] != '#'
				|| (colorString.Length != 7 && colorString.Length != 9)
				|| !uint.TryParse (colorString.Substring (1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v))
				throw new ArgumentException ("Unknown color");
			if (colorString.Length == 7)
				v |= 0xFF000000;
			return new Color ((int)v);
		}

		public override string ToString ()
		{
			return "#" + argb.ToString ("X8");
		}
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			SrcIn = 5,
			Multiply = 13,
		}
	}

	public class Point : Java.Lang.Object
	{
		public Point ()
		{
		}

		public Point (int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect ()
		{
		}

		public Rect (int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }

		public bool Contains (int x, int y)
		{
			return Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
		}
	}
}
