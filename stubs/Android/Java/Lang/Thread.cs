// Stand-in of the Android host (Mono.Android) for the AroundMe app: java.lang.Thread over the .NET thread.
using System;

namespace Java.Lang
{
	public class Thread : Object
	{
		[ThreadStatic] static Thread current;
		readonly System.Threading.Thread thread;
		static IUncaughtExceptionHandler handler;

		Thread (System.Threading.Thread thread)
		{
			this.thread = thread;
		}

		public static Thread CurrentThread ()
		{
			return current ?? (current = new Thread (System.Threading.Thread.CurrentThread));
		}

		public long Id { get { return thread.ManagedThreadId; } }

		/// <summary>
		/// One static handler serves every thread here; Java keeps a handler per thread.
		/// </summary>
		public IUncaughtExceptionHandler UncaughtExceptionHandler {
			get { return handler; }
			set { handler = value; }
		}

		public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

		public interface IUncaughtExceptionHandler
		{
			void UncaughtException (Thread thread, Throwable ex);
		}
	}
}
