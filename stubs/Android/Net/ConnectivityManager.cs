// Stand-in of the Android host (Mono.Android) for the AroundMe app: network state from the device's network switch.
using Android.Host;

namespace Android.Net
{
	public enum ConnectivityType
	{
		Mobile = 0,
		Wifi = 1,
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		internal ConnectivityManager ()
		{
		}

		public NetworkInfo GetNetworkInfo (ConnectivityType networkType)
		{
			return new NetworkInfo (Device.NetworkOn);
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo (bool available)
		{
			IsAvailable = available;
		}

		public bool IsAvailable { get; private set; }
	}

	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri (string text)
		{
			this.text = text;
		}

		public static Uri Parse (string uriString)
		{
			return new Uri (uriString);
		}

		public override string ToString ()
		{
			return text;
		}
	}
}
