using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.GoogleMaps;
using Android.Locations;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Java.Lang;
using Boolean = Java.Lang.Boolean;
using Environment = Android.OS.Environment;
using Java.Security;
using Android.Graphics.Drawables;
using Android.Graphics;
using Java.Util;

using Math=System.Math;
using Java.Text;

namespace AroundMe
{
	class AndroidHelpers
	{
        public AndroidHelpers() { }
		
		public static void LogDebug(string tag, string msg)
		{
		    Android.Util.Log.Debug(tag, msg);
		}
		
		public static void LogInfo(string tag, string msg)
		{
		    Android.Util.Log.Info(tag, msg);
		}
		
		public static void SetExceptionHandler()
		{
		    AndroidHelpers.LogDebug("Android Helpers", string.Format("Set Exceptions handler on: {0} {1} {2}", Java.Lang.Thread.CurrentThread().Id, Java.Lang.Thread.CurrentThread().Handle.ToString(), Java.Lang.Thread.CurrentThread().Handle.ToInt32()));
            
#if !DEBUG
				Java.Lang.Thread.CurrentThread().UncaughtExceptionHandler = new AMUncaughtExceptionHandler();
#endif
		
		}

		public static bool CanConnectToNetwork()
		{
			const string svcName = Context.ConnectivityService;
			var connectivityManager = (global::Android.Net.ConnectivityManager) Android.App.Application.Context.GetSystemService(svcName);
			return 
				connectivityManager.GetNetworkInfo (global::Android.Net.ConnectivityType.Mobile) != null &&
				connectivityManager.GetNetworkInfo (global::Android.Net.ConnectivityType.Mobile).IsAvailable || 
				connectivityManager.GetNetworkInfo (global::Android.Net.ConnectivityType.Wifi) != null &&
				connectivityManager.GetNetworkInfo (global::Android.Net.ConnectivityType.Wifi).IsAvailable;
		}
		
        public static ScreenOrientation GetScreenOrientation()
        {
            //http://developer.android.com/reference/android/content/res/Configuration.html
            try
            {
                var service = Android.App.Application.Context.GetSystemService("window").JavaCast<global::Android.Views.IWindowManager>();
                switch (service.DefaultDisplay.Orientation)
                {
                    case 0:
                    case 2:
                        return ScreenOrientation.Portrait;
                    case 1:
                    case 3:
                        return ScreenOrientation.Landscape;
                }
                return ScreenOrientation.Unditermined;
            }
            catch
            {
                return ScreenOrientation.Unditermined;
            }
        }

        public static GeoPoint GetGeoPoint(float latitude, float longitude)
        {
            return new GeoPoint((int)(latitude * 1E6), (int)(longitude * 1E6));
        }
        public static GeoPoint GetGeoPoint(double latitude, double longitude)
        {
            return new GeoPoint((int) (latitude * 1E6), (int) (longitude * 1E6));
        }
        
        public static GeoPoint GetGeoPoint(Address address)
        {
            return GetGeoPoint(address.Latitude, address.Longitude);
        }
        
        public static GeoPoint GetGeoPoint(Entry entry)
        {
            return GetGeoPoint(entry.Latitude, entry.Longitude); 
        }

        public static int GetPixels(int dp)
        {
            global::Android.Views.IWindowManager wmgr = Application.Context.GetSystemService("window").JavaCast<global::Android.Views.IWindowManager>();
            DisplayMetrics metrics = new DisplayMetrics();
            wmgr.DefaultDisplay.GetMetrics(metrics);
            var scale = metrics.Density;
        
        // Convert the dps to pixels, based on density scale
        return (int)(dp * scale + 0.5f);
        }
        
        public static int GetDensity()
        {
            global::Android.Views.IWindowManager wmgr = Application.Context.GetSystemService("window").JavaCast<global::Android.Views.IWindowManager>();
            DisplayMetrics metrics = new DisplayMetrics();
            wmgr.DefaultDisplay.GetMetrics(metrics);
            return (int)metrics.Density;
        }
        
        public static int GetScreenWidth()
        {
            global::Android.Views.IWindowManager wmgr = Application.Context.GetSystemService("window").JavaCast<global::Android.Views.IWindowManager>();
            DisplayMetrics metrics = new DisplayMetrics();
            wmgr.DefaultDisplay.GetMetrics(metrics);
            return metrics.WidthPixels;
        }
        
        public static int GetScreenHeight()
        {
            global::Android.Views.IWindowManager wmgr = Application.Context.GetSystemService("window").JavaCast<global::Android.Views.IWindowManager>();
            DisplayMetrics metrics = new DisplayMetrics();
            wmgr.DefaultDisplay.GetMetrics(metrics);
            return metrics.HeightPixels;
        }

        public static bool ResizeBitmapDrawable(int newWidthDp, int newHeightDp, ref BitmapDrawable bd)
        {
            float newWidth = (float)GetPixels(newWidthDp);
            float newHeight = (float)GetPixels(newHeightDp);
 
 
            // Get the scale on the x-axis
            float xScale = newWidth/(float)bd.IntrinsicWidth;
            
            // Get the scale on the y-axis
            float yScale = newHeight/(float)bd.IntrinsicHeight;
 
 
            float idealSizeScale;
            
            if(xScale <= yScale)
            {
                idealSizeScale = xScale;    
            }
            else
            {
                idealSizeScale = yScale;
            }
 
            // New bitmap
            Bitmap coverBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(bd.Bitmap, (int)((float)bd.IntrinsicWidth * idealSizeScale),
                                                     (int)((float)bd.IntrinsicHeight * idealSizeScale), false);
            
            bd = new BitmapDrawable(Android.App.Application.Context.Resources, coverBitmap);
            return true;
            
        }
		
		public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
			float height = options.OutHeight;
			float width = options.OutWidth;
			double inSampleSize = 1D;

            if (height > reqHeight || width > reqWidth) {
				inSampleSize = width > height ? height / reqHeight : width / reqWidth;
            }
			return (int) inSampleSize;
        }
		
		public static double CalculateInSampleSize(
            int width, int height, int reqWidth, int reqHeight) {
			if (width == 0 || height == 0 || reqWidth == 0 || reqHeight == 0) {
				return (1);
			}
			
			double inSampleSize = 1D;
			
            if (height > reqHeight || width > reqWidth) {
				inSampleSize = width > height
                    ? (double) height / (double) reqHeight
                        : (double) width / (double) reqWidth;
            }
			return inSampleSize;
        }
		
		public static Android.Graphics.Bitmap SampledBitmapFromDrawable(global::Android.Graphics.Drawables.Drawable drawable, int reqWidth, int reqHeight, bool lowQuality = false)
		{
			int width = ((BitmapDrawable)drawable).Bitmap.Width;
			int height = ((BitmapDrawable)drawable).Bitmap.Height;
			
			
	        double sampleSize = AndroidHelpers.CalculateInSampleSize(width, height, reqWidth, reqHeight);
			
			if(lowQuality)
			{
				sampleSize *= 2;
			}
			
			Bitmap decodedBitmap = Bitmap.CreateBitmap ((Int32)(width/sampleSize), (int)(height/sampleSize), Android.Graphics.Bitmap.Config.Argb8888);
			
			Canvas canvas = new Canvas (decodedBitmap);
			drawable.SetBounds (0, 0, (int)(width / sampleSize), (int)(height / sampleSize));
			drawable.Draw (canvas);
			
			return decodedBitmap;
		}
		
		
		
		public static Android.Graphics.Bitmap DecodeSampledBitmapFromBytes(byte[] data, int reqWidth, int reqHeight, bool lowQuality = false)
		{
			            
			using (var options = new BitmapFactory.Options { InJustDecodeBounds = true })
            {
                BitmapFactory.DecodeByteArray(data, 0, data.Length, options);

                options.InSampleSize = AndroidHelpers.CalculateInSampleSize(options, reqWidth, reqHeight);
				
				if(lowQuality)
				{
					options.InSampleSize = options.InSampleSize * 2;
				}
				
                options.InJustDecodeBounds = false;

				return BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
            }
		}
		
	}
}
