/*
 * Caches remote images on disk under a hashed file name and hands them out as drawables. GetImage
 * decodes the file on a hit; on a miss it records the caller in _requests, starts one thread-pool
 * download per URL and returns null, and later callers for the same URL only join that waiting
 * list. When the download ends, the worker removes the URL's entry and calls UpdatedImage on each
 * waiter if the file now exists. DeQueueRequest empties a URL's list so its callers are not told.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Graphics;
using Android.Graphics.Drawables;
using MonoTouch.Dialog.Utilities;

namespace AroundMe
{
	/// <summary>
	/// Downloads images over HTTP into a cache folder and hands them out as drawables. A miss
	/// returns null and, once the file is downloaded, tells the caller through UpdatedImage.
	/// </summary>
	public class ImageManager
	{
		private static readonly ImageManager _instance = new ImageManager ();
		private static readonly HttpClient _http = new HttpClient ();
		private readonly Dictionary<string, List<IImageUpdated>> _requests = new Dictionary<string, List<IImageUpdated>> ();

		public static ImageManager Instance {
			get { return _instance; }
		}

		private string CacheFolder {
			// CreateDirectory makes the folder if it is absent and does nothing if it exists, so
			// every access yields a usable path.
			get { return Directory.CreateDirectory (System.IO.Path.Combine (Android.App.Application.Context.FilesDir.AbsolutePath, "images")).FullName; }
		}

		public IEnumerable<string> CachedImageNames {
			get { return Directory.GetFiles (CacheFolder).Select (f => System.IO.Path.GetFileName (f)).ToList (); }
		}

		public string CachedName (string url)
		{
			// Hex of the MD5 of the UTF-8 URL, 32 uppercase characters, so any URL maps to a
			// fixed-length name that is safe as a file name.
			return Convert.ToHexString (MD5.HashData (Encoding.UTF8.GetBytes (url)));
		}

		public Drawable GetImage (string url, IImageUpdated notify = null)
		{
			string file = System.IO.Path.Combine (CacheFolder, CachedName (url));
			if (File.Exists (file)) {
				return new BitmapDrawable (Android.App.Application.Context.Resources, BitmapFactory.DecodeFile (file));
			}
			lock (_requests) {
				// A download of this URL is already running; the caller is added to its list
				// instead of starting another.
				if (_requests.ContainsKey (url)) {
					if (notify != null)
						_requests [url].Add (notify);
					return null;
				}
				_requests [url] = new List<IImageUpdated> ();
				if (notify != null)
					_requests [url].Add (notify);
			}
			ThreadPool.QueueUserWorkItem (state => {
				CacheImage (url);
				List<IImageUpdated> waiting;
				lock (_requests) {
					_requests.TryGetValue (url, out waiting);
					_requests.Remove (url);
				}
				// A failed download leaves no file, so its waiters are dropped without notice and
				// the next GetImage for that URL tries again.
				if (waiting != null && File.Exists (file)) {
					waiting.ForEach (n => n.UpdatedImage (new Uri (url)));
				}
			});
			return null;
		}

		public void DeQueueRequest (string url)
		{
			lock (_requests) {
				if (_requests.ContainsKey (url))
					_requests [url].Clear ();
			}
		}

		public void CacheImage (string url)
		{
			try {
				byte[] data = _http.GetByteArrayAsync (url).Result;
				File.WriteAllBytes (System.IO.Path.Combine (CacheFolder, CachedName (url)), data);
			} catch (Exception e) {
				Android.Util.Log.Error ("ImageManager", string.Format ("Could not cache {0}: {1}", url, e.Message));
			}
		}

		public void DeleteFilesFromCache (IEnumerable<string> names)
		{
			foreach (string name in names.ToList ()) {
				File.Delete (System.IO.Path.Combine (CacheFolder, name));
			}
		}
	}
}
