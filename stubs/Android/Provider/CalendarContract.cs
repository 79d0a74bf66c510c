// Stand-in of the Android host (Mono.Android) for the AroundMe app: the calendar provider's address.
namespace Android.Provider
{
	public static class CalendarContract
	{
		public static Android.Net.Uri ContentUri { get { return Android.Net.Uri.Parse ("content://com.android.calendar"); } }
	}
}
