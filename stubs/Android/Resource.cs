// Stand-in of the Android host (Mono.Android) for the AroundMe app: the framework's own resource ids.
namespace Android
{
	public static class Resource
	{
		public static class Layout
		{
			public const int SimpleSpinnerItem = 17367048;
		}
	}
}
