using System;
using Android.Util;
using Java.Lang;
using Android.Runtime;

namespace AroundMe
    {
    public class AMUncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
        #region IUncaughtExceptionHandler Members

        /// <summary>
        /// Logs the thread id and stack trace, then hands the exception on to the default handler,
        /// which ends the process.
        /// </summary>
        public void UncaughtException (Java.Lang.Thread thread, Java.Lang.Throwable throwable)
            {
            Log.Debug ("Uncaught Exception", string.Format ("thread: {0}, mesage: {1}", thread.Id, throwable.StackTrace));
            Java.Lang.Thread.DefaultUncaughtExceptionHandler.UncaughtException (thread, throwable);
            }
        #endregion
        }
    }
