// Stand-in of the Android host (Mono.Android) for the AroundMe app: toasts, printed by the device.
using Android.Content;
using Android.Host;

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;

		Toast (string text)
		{
			this.text = text;
		}

		public static Toast MakeText (Context context, string text, ToastLength duration)
		{
			return new Toast (text);
		}

		public void Show ()
		{
			Device.Print ("TOAST: " + text);
		}
	}
}
