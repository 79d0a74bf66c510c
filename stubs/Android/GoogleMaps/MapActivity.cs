// Stand-in of the Google Maps v1 add-on for the AroundMe app: the activity that hosts a MapView.
namespace Android.GoogleMaps
{
	public abstract class MapActivity : Android.App.Activity
	{
		protected abstract bool IsRouteDisplayed { get; }
	}
}
