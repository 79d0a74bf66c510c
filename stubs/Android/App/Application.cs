// Stand-in of the Android host (Mono.Android) for the AroundMe app: the application object.
using System;
using Android.Runtime;

namespace Android.App
{
	public class Application : Android.Content.Context
	{
		protected Application (IntPtr javaReference, JniHandleOwnership transfer)
		{
			context = this;
		}

		static Android.Content.Context context;

		// The application's context (the application object once the device has made it).
		public static Android.Content.Context Context {
			get { return context ?? (context = new HostContext ()); }
		}

		public virtual void OnCreate ()
		{
		}

		sealed class HostContext : Android.Content.Context
		{
		}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}
}
