// Stand-in of the Android host (Mono.Android) for the AroundMe app: launch modes and screen orientations.
namespace Android.Content.PM
{
	public enum LaunchMode
	{
		SingleTop = 1,
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
		Sensor = 4,
		Nosensor = 5,
		SensorPortrait = 7,
	}
}
