// Stand-in of the Android host (Mono.Android) for the AroundMe app: bitmaps know their size; nothing is drawn.
using System;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap (int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsRecycled { get; private set; }

		public void Recycle ()
		{
			IsRecycled = true;
		}

		public static Bitmap CreateBitmap (int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException ("width and height must be > 0");
			return new Bitmap (width, height);
		}

		public static Bitmap CreateScaledBitmap (Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (src.IsRecycled)
				throw new InvalidOperationException ("Can't call createScaledBitmap on a recycled bitmap");
			return CreateBitmap (dstWidth, dstHeight, Config.Argb8888);
		}

		public override string ToString ()
		{
			return "bitmap " + Width + "x" + Height;
		}

		public enum Config
		{
			Argb8888 = 5,
		}
	}

	public class Canvas : Java.Lang.Object
	{
		/// <summary>
		/// The bitmap is ignored, so any bitmap is accepted; Android throws for an immutable one,
		/// such as any from BitmapFactory.
		/// </summary>
		public Canvas (Bitmap bitmap)
		{
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray (byte[] data, int offset, int length, Options opts)
		{
			int w, h;
			// Only PNG and JPEG sizes are read, so GIF or WebP, which Android decodes, give null
			// here.
			if (!ImageHeader.TryReadSize (data, offset, length, out w, out h))
				return null;
			// The sample size is used as given, while Android rounds it down to a power of two and
			// reports unscaled sizes when only bounds are decoded.
			int sample = opts == null || opts.InSampleSize < 1 ? 1 : opts.InSampleSize;
			if (opts != null) {
				opts.OutWidth = w / sample;
				opts.OutHeight = h / sample;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return new Bitmap (Math.Max (1, w / sample), Math.Max (1, h / sample));
		}

		public static Bitmap DecodeFile (string pathName)
		{
			if (!System.IO.File.Exists (pathName))
				return null;
			var data = System.IO.File.ReadAllBytes (pathName);
			return DecodeByteArray (data, 0, data.Length, null);
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; internal set; }
			public int OutHeight { get; internal set; }
		}
	}

	// Reads the pixel size from a PNG or JPEG header.
	static class ImageHeader
	{
		public static bool TryReadSize (byte[] d, int off, int len, out int width, out int height)
		{
			width = height = 0;
			int end = off + len;
			if (len >= 24 && d [off] == 0x89 && d [off + 1] == 'P' && d [off + 2] == 'N' && d [off + 3] == 'G') {
				width = BigEndian (d, off + 16);
				height = BigEndian (d, off + 20);
				return width > 0 && height > 0;
			}
			if (len < 4 || d [off] != 0xFF || d [off + 1] != 0xD8)
				return false;
			int i = off + 2;
			while (i + 9 < end) {
				if (d [i] != 0xFF) {
					i++;
					continue;
				}
				int marker = d [i + 1];
				if (marker == 0xFF) {
					i++;
					continue;
				}
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) {
					i += 2;
					continue;
				}
				int segLen = d [i + 2] << 8 | d [i + 3];
				// Start-of-frame markers (baseline, progressive...) hold the size; C4, C8 and CC are not frames.
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
					height = d [i + 5] << 8 | d [i + 6];
					width = d [i + 7] << 8 | d [i + 8];
					return width > 0 && height > 0;
				}
				i += 2 + segLen;
			}
			return false;
		}

		static int BigEndian (byte[] d, int i)
		{
			return d [i] << 24 | d [i + 1] << 16 | d [i + 2] << 8 | d [i + 3];
		}
	}
}
