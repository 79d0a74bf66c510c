/*
 * Application subclass that Android creates before any activity; it publishes itself and its
 * thread as statics, creates the shared DatabaseHelper, counts the Configuration table, fetches
 * the UpdateManager singleton and logs any unhandled Java exception.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using System.Threading;
using Android.Util;

namespace AroundMe
{
	[Application]
	public class AroundMeApplication : Application
	{
		/// <summary>
		/// Xamarin.Android calls this JNI handle constructor, so Current and MainThread are set
		/// before OnCreate or any activity runs.
		/// </summary>
		public AroundMeApplication (IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
			AroundMeApplication.Current = this;
			AroundMeApplication.MainThread = Thread.CurrentThread;
			AndroidHelpers.SetExceptionHandler();
		}

		private static DatabaseHelper _dbHelper;

		public static AroundMeApplication Current {
			get;
			private set;
		}

		public static Thread MainThread {
			get;
			private set;
		}
		
		public static DatabaseHelper DBHelper {
			get {return _dbHelper;}
		}
		
		public override void OnCreate ()
		{	
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser +=  UnhandledExceptionRaiser;
            // The helper is created before the repository and update manager are touched below.
            _dbHelper = new DatabaseHelper();
			
			Repository.CountTable<Configuration>();
			UpdateManager.GetInstance();
			
			base.OnCreate ();
		}
		
		private void UnhandledExceptionRaiser (object sender, global::Android.Runtime.RaiseThrowableEventArgs e) {
        	// Only logs the stack trace; Handled is left unset, so the exception keeps
        	// propagating.
        	AndroidHelpers.LogDebug("Application", String.Format("UncaughtException! : {0}", e.Exception.StackTrace));
			
		}

	
	}
}
