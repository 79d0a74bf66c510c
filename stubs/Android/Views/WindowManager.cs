// Stand-in of the Android host (Mono.Android) for the AroundMe app: the window manager and the device's display.
using Android.Host;
using Android.Util;

namespace Android.Views
{
	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
	}

	class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get { return new Display (); } }
	}

	public class Display : Java.Lang.Object
	{
		internal Display ()
		{
		}

		// 0 portrait, 1 landscape.
		public int Orientation { get { return Device.ScreenWidth > Device.ScreenHeight ? 1 : 0; } }

		public void GetMetrics (DisplayMetrics outMetrics)
		{
			outMetrics.Density = Device.Density;
			outMetrics.WidthPixels = Device.ScreenWidth;
			outMetrics.HeightPixels = Device.ScreenHeight;
		}
	}
}
