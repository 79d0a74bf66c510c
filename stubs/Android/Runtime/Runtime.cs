// Stand-in of the Android host (Mono.Android) for the AroundMe app: the runtime glue the app touches.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs (Exception e)
		{
			Exception = e;
		}

		public Exception Exception { get; private set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		// The device reports an exception nobody caught to the app's handlers.
		public static void RaiseUnhandled (Exception e)
		{
			var h = UnhandledExceptionRaiser;
			if (h != null)
				h (null, new RaiseThrowableEventArgs (e));
		}
	}

	public static class Extensions
	{
		public static T JavaCast<T> (this Java.Lang.Object instance) where T : class
		{
			return instance == null ? null : (T)(object)instance;
		}
	}
}
