// Stand-in of the phone that runs the AroundMe app: tells when the app has no work left (UI queue, thread pool, HTTP requests).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AroundMe.Device
{
	static class Work
	{
		static int httpInFlight;

		// Counts HTTP requests from the start of the request to its response.
		public static void Track ()
		{
			DiagnosticListener.AllListeners.Subscribe (new Observer<DiagnosticListener> (listener => {
				if (listener.Name == "HttpHandlerDiagnosticListener")
					listener.Subscribe (new Observer<KeyValuePair<string, object>> (e => {
						if (e.Key == "System.Net.Http.HttpRequestOut.Start")
							Interlocked.Increment (ref httpInFlight);
						else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
							Interlocked.Decrement (ref httpInFlight);
					}), name => name.StartsWith ("System.Net.Http.HttpRequestOut"));
			}));
		}

		static bool Idle ()
		{
			int maxWorkers, maxIo, freeWorkers, freeIo;
			ThreadPool.GetMaxThreads (out maxWorkers, out maxIo);
			ThreadPool.GetAvailableThreads (out freeWorkers, out freeIo);
			return Android.Host.Device.PendingUiActions == 0 && ThreadPool.PendingWorkItemCount == 0
				&& maxWorkers == freeWorkers && Volatile.Read (ref httpInFlight) == 0;
		}

		// Waits until nothing has run for 300 ms; false on timeout.
		public static bool WaitIdle (TimeSpan timeout)
		{
			var clock = Stopwatch.StartNew ();
			var quiet = Stopwatch.StartNew ();
			while (clock.Elapsed < timeout) {
				if (!Idle ())
					quiet.Restart ();
				else if (quiet.ElapsedMilliseconds >= 300)
					return true;
				Thread.Sleep (10);
			}
			return false;
		}

		sealed class Observer<T> : IObserver<T>
		{
			readonly Action<T> next;

			public Observer (Action<T> next)
			{
				this.next = next;
			}

			public void OnNext (T value) { next (value); }
			public void OnError (Exception error) { }
			public void OnCompleted () { }
		}
	}
}
