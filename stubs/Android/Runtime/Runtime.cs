// Stand-in of the Android host (Mono.Android) for the AroundMe app: the runtime glue the app touches.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs (Exception e)
		{
			Exception = e;
		}

		public Exception Exception { get; private set; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		// The device reports an exception nobody caught; true when a handler marked it handled.
		public static bool RaiseUnhandled (Exception e)
		{
			var h = UnhandledExceptionRaiser;
			if (h == null)
				return false;
			var args = new RaiseThrowableEventArgs (e);
			h (null, args);
			return args.Handled;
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
