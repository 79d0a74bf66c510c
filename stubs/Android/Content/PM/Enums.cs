// Stand-in of the Android host (Mono.Android) for the AroundMe app: launch modes and screen orientations.
namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
	}

	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1,
		Sensor = 4,
		Nosensor = 5,
		SensorPortrait = 7,
	}
}
