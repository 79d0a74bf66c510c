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
        /// Logs the thread id and stack trace only. The exception is not rethrown or reported
        /// anywhere else.
        /// </summary>
        public void UncaughtException (Java.Lang.Thread thread, Java.Lang.Throwable throwable)
            {
            Log.Debug ("Uncaught Exception", string.Format ("thread: {0}, mesage: {1}", thread.Id, throwable.StackTrace));
            }
        #endregion
        }
    }
