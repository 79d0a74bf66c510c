/*
 * Supplies full-width image views for a list of image URLs. Each position gets one view, kept in a
 * dictionary and returned on every later call. Each new view is filled from a pool thread:
 * ImageManager either returns the image at once or later calls UpdatedImage with its URL. The
 * _imageNotifications map, guarded by a lock that all instances share, pairs waiting views with
 * their URLs. SetImage resamples the drawable and assigns the bitmap on the UI thread of the
 * Activity passed as the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Util.Concurrent;

namespace AroundMe
{
	public class ImageListAdapter : BaseAdapter<string>, MonoTouch.Dialog.Utilities.IImageUpdated
	{
		Context _context;
		/// <summary>
		/// Count, the indexer and the pool-thread fetches all read this list by position.
		/// </summary>
		public IList<string> _items;
       
        /// <summary>
        /// Maps each position to its view. Views are created once and kept, and convertView is
        /// never used.
        /// </summary>
        Dictionary<int, ImageView> _dict;
		int _screenWidth;
        /// <summary>
        /// Static, so every adapter instance takes the same lock even though each has its own
        /// notification map.
        /// </summary>
        private static object _notificationsLocker = new object();
        /// <summary>
        /// Maps each view to the URL of its pending image; UpdatedImage uses it to find the view
        /// for a finished download.
        /// </summary>
        readonly Dictionary<ImageView, string> _imageNotifications = new Dictionary<ImageView, string>();
        
		public ImageListAdapter(Context context, IList<string> images )
		{
			_context = context;
			_items = images;
			_dict = new Dictionary<int, ImageView>();

			_screenWidth = AndroidHelpers.GetScreenWidth();
		}

		public override int Count
		{
			get
			{
				return _items.Count;
			}
		}

		public override string this [int position]
		{
			get
			{
				return _items[position];
			}
		}

		public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
		{
			ImageView iv;
			bool haveItem = _dict.TryGetValue(position, out iv);
            
			if (!haveItem) 
			{
                iv = new ImageView (_context);
                this.SetImageViewParameters (ref iv);

                ThreadPool.QueueUserWorkItem(state =>
                {
                    // The view waits for its URL before the request, so a download that finishes
                    // straight away still finds it; a cached image takes it out again.
                    lock (_notificationsLocker)
                    {
                        _imageNotifications[iv] = _items [position];
                    }
                    // Passing this as the IImageUpdated callback means a miss leads to a later
                    // UpdatedImage call.
                    Drawable image = ImageManager.Instance.GetImage(_items [position], this);

                    if (image != null)
                    {
                        lock (_notificationsLocker)
                        {
                            _imageNotifications.Remove(iv);
                        }
                        AndroidHelpers.LogDebug("Entrylistadapter", string.Format("Image set form file: {0}", _items [position]));

                        // A new drawable from the constant state is handed on, and the original's
                        // bitmap is recycled and disposed; any exception in that cleanup is
                        // swallowed.
                        this.SetImage(iv, image.GetConstantState().NewDrawable());

                        try
                        {
                            ((BitmapDrawable)image).Bitmap.Recycle();

                            image.Dispose();
                            image = null;
                        }
                        catch
                        {}
                    }
                    else
                    {
                        // On a miss the view stays registered under its URL; the entry is
                        // rewritten, or added again if it was removed in the meantime.
                        lock (_notificationsLocker)
                        {
                            if (_imageNotifications.ContainsKey(iv))
                            {
                                _imageNotifications[iv] = _items [position];
                            }
                            else
                            {
                                _imageNotifications.Add(iv, _items [position]);
                                AndroidHelpers.LogDebug("Entrylistadapter", string.Format("Image list dict: {0}", _imageNotifications.Count));
                            }
                        }
                    }
                });

                // Stored before the work item runs, so the next GetView for this position returns
                // the same view whether or not its image has arrived.
                _dict.Add (position, iv);
			}
			
			return iv;
		}

        public void UpdatedImage(Uri uri)
        { 
            // Fetched again by URL once the download has finished; a result that is still null is
            // only logged.
            Drawable image = ImageManager.Instance.GetImage(uri.AbsoluteUri, this);
            
            if(image != null)
            {
                AndroidHelpers.LogDebug("Entrylistadapter", string.Format("Image set from callback: {0}", uri.AbsoluteUri));
                KeyValuePair<ImageView, string> kvp;
                lock (_notificationsLocker)
                {
                    // Only the first view waiting on this URL is filled; if two positions share a
                    // URL, the other one keeps its entry.
                    if (_imageNotifications.ContainsValue(uri.AbsoluteUri))
                    {
                        kvp = _imageNotifications.Where(f => f.Value == uri.AbsoluteUri).FirstOrDefault();
                        _imageNotifications.Remove(kvp.Key);
                    }
                    else
                    {
                        // When no view is waiting for the URL, the image is dropped.
                        return;
                    }
                }
                SetImage(kvp.Key, image);
            }
            else
            {
                AndroidHelpers.LogDebug("Entrylistadapter", string.Format("Shouldn't be happening, callback still null image: {0}", uri.AbsoluteUri));
            }
        }

        private void SetImage(ImageView view , Drawable drawable)
        {
            if(drawable == null){ return; }

            // Resampled with the screen width and 160 as bounds before posting; the cast below
            // requires _context to be an Activity.
            Bitmap bm = AndroidHelpers.SampledBitmapFromDrawable(drawable, _screenWidth, 160, false);
            ((Activity)_context).RunOnUiThread(()=>{

                AndroidHelpers.LogDebug("Entrylistadapter", "setting");

                view.SetImageBitmap(bm);
                view.Visibility = ViewStates.Visible;

                // After the bitmap is assigned, only the managed wrappers are disposed.
                bm.Dispose();
                drawable.Dispose();
            });
        }

        protected void SetImageViewParameters ( ref ImageView iv )
        {            
            iv.SetScaleType(ImageView.ScaleType.FitCenter);
            iv.SetBackgroundColor(Color.White);
            // Gallery layout params fill the parent in both directions, with a white background
            // around the fitted image.
            iv.LayoutParameters = new Gallery.LayoutParams (Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
        }

		public override long GetItemId (int position)
		{
			return position;
		}

		public string GetEntryItem (int position)
		{
			// Positions at or past Count return null instead of throwing; negative positions still
			// reach the list indexer.
			if(position < _items.Count)
			{
				return _items[position];
			}
			else
			{
				return null;	
			}
		}
   	}
}
