/*
 * Adapter that feeds a gallery one ImageView per slide and loads each slide image off the UI
 * thread. Views are built once per position and kept in _dict. ImageManager either returns a
 * drawable at once or later calls UpdatedImage with the Url. Until then, _imageNotifications maps
 * each waiting view to its Url. SetImage scales the bitmap to the screen and posts it to the UI
 * thread. The context must be an Activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MonoTouch.Dialog.Utilities;
using System.Threading;

namespace AroundMe {
	public class HomeSliderAdapter : BaseAdapter<HomeSlider>, IImageUpdated {
		private const string tag = "Entrylistadapter";
		Android.Content.Context _context;
		/// <summary>
		/// Position to view cache; GetView ignores convertView and returns the stored view, so each
		/// position is built once.
		/// </summary>
		private Dictionary<int, Android.Widget.ImageView> _dict;
		private IList<HomeSlider> _slides;
		private ScreenOrientation _orientation;
		private int _screenWidth;
		private int _screenHeight;
		private static object _notificationsLocker = new object();
		/// <summary>
		/// Views still waiting for an image, keyed by view with the Url they wait for; guarded by
		/// the static _notificationsLocker.
		/// </summary>
		private Dictionary<ImageView, string> _imageNotifications;
		

		public HomeSliderAdapter(Android.Content.Context context, 
								 IList<HomeSlider> slides) {
			
			lock (_notificationsLocker) {
				_imageNotifications = new Dictionary<ImageView, string>();
			}
			this._context = context;
			if (_dict == null) {
				_dict = new Dictionary<int, ImageView>();
			}
			lock (_dict) {
				_dict = new Dictionary<Int32, ImageView>();
			}
			// Slides with a null or empty Url are dropped, so positions index this filtered list
			// and Count can be smaller than the input.
			this._slides = slides.Where(s => !string.IsNullOrEmpty(s.Url)). ToList();
			_orientation = AndroidHelpers.GetScreenOrientation();
			_screenWidth = AndroidHelpers.GetScreenWidth();
			_screenHeight = AndroidHelpers.GetScreenHeight();
		}
    
		public override int Count {
			get { return _slides.Count; }
		}
  
		public override HomeSlider this[int position] {
			get { return _slides[position]; }
		}
 
		/// <summary>
		/// On a cache miss the view is created, queued for loading and stored under its position
		/// while _dict is still locked, so a second call for that position reuses it.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent) {                   
			ImageView iv;
			lock (_dict) {
				bool fetched = _dict.TryGetValue(position, out iv);
				
				if (!fetched) {
					iv = new ImageView(_context);
					SetImageViewParameters(ref iv);
		
						ThreadPool.QueueUserWorkItem((object state) => {
							// The view waits for its Url before the request, so a download that
							// finishes straight away still finds it; a cached image takes it out.
							lock (_notificationsLocker) {
								_imageNotifications[iv] = _slides[position].Url;
							}
							Drawable d  = ImageManager.Instance.GetImage(_slides[position].Url, this);
                                        if (d != null) {                                   
								lock (_notificationsLocker) {
									_imageNotifications.Remove(iv);
								}
								AndroidHelpers.LogDebug(tag, string.Format("Image set from file: {0}", _slides[position].Url));
								
								// A fresh drawable from the constant state goes to SetImage, so
								// the original can be recycled and disposed right after.
								SetImage(iv, d.GetConstantState().NewDrawable());
								try {
									((BitmapDrawable) d).Bitmap.Recycle();
									d.Dispose();
									d = null;
								} catch {}
                                        } else {
								// A null result means the image is not ready yet; the view stays
								// remembered against its Url so UpdatedImage can fill it when the
								// callback arrives. A view keeps only its latest Url.
								lock (_notificationsLocker) {
									if (_imageNotifications.ContainsKey(iv)) {
										_imageNotifications[iv] = _slides[position].Url;
									} else {
										_imageNotifications.Add(iv, _slides[position].Url);
										AndroidHelpers.LogDebug(tag, string.Format("Image list dict: {0}", _imageNotifications.Count));
									}
								}
							}
						});
						_dict.Add(position, iv);
				}
			}
			return iv;
		}

		/// <summary>
		/// ImageManager calls this once an image is ready; the drawable is fetched again by its
		/// absolute Uri.
		/// </summary>
		public void UpdatedImage (Uri uri) {
			Drawable d = ImageManager.Instance.GetImage(uri.AbsoluteUri, this);
			if (d != null) {
				AndroidHelpers.LogDebug(tag, string.Format("Image set from callback: {0}", uri.AbsoluteUri));
				KeyValuePair<ImageView, string >  kvp = default(KeyValuePair<ImageView, string>);
				lock (_notificationsLocker) {
					if (_imageNotifications.ContainsValue(uri.AbsoluteUri)) {
						// Only the first view waiting on this Url is filled and removed; if two
						// views share a Url, the other keeps waiting.
						kvp = _imageNotifications.Where(kvp2 => kvp2.Value == uri.AbsoluteUri).FirstOrDefault();
						if (kvp.Key == null) {
							return;
						}
						_imageNotifications.Remove(kvp.Key);
					}
				}
				// kvp is still the default, with a null Key, when no view waits on this Url, so
				// nothing is set.
				if (kvp.Key != null) {
					SetImage(kvp.Key, d);
				}
			} else {
				AndroidHelpers.LogDebug(tag, string.Format("Shouldn't be happening, callback still null image: {0}", uri.AbsoluteUri));
			}

		}
    
		private void SetImage(ImageView view, Drawable drawable) {
			if (drawable == null) {
				return;
			}
			// The bitmap is sampled down to the screen size captured in the constructor before the
			// UI thread sees it.
			Bitmap bm = AndroidHelpers.SampledBitmapFromDrawable(drawable, _screenWidth, _screenHeight, false);
			if (_context == null || view == null) {
				return;
			}
			((Activity)_context).RunOnUiThread(() => {
				AndroidHelpers.LogDebug(tag, "setting");
				view.SetImageBitmap(bm);
                view.Visibility = ViewStates.Visible;
				bm.Dispose();
				drawable.Dispose();
			});
		}
  
		public override long GetItemId(int position) {
			return position;
		}
	  
		/// <summary>
		/// Returns null for a position past the end; a negative position still throws from the list
		/// indexer.
		/// </summary>
		public HomeSlider GetHomeSlideItem(int position) {
			if (position < _slides.Count) {
				return _slides[position];
			}
			return null;
		}
		
		public void SetImageViewParameters(ref ImageView iv) {
			iv.SetBackgroundColor(Android.Graphics.Color.Black);
			int pixels = AndroidHelpers.GetPixels(10);
			// Horizontal padding of GetPixels(10) on each side, with no vertical padding,
			// separates neighbouring slides.
			iv.SetPadding(pixels, 0, pixels, 0);
			if (_orientation == ScreenOrientation.Landscape) {
			iv.SetScaleType(ImageView.ScaleType.FitCenter);
			} else {
				iv.SetScaleType(ImageView.ScaleType.FitCenter);
			}
			
           
			iv.LayoutParameters = new Gallery.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		/// <summary>
		/// Clearing the pending map first means a late UpdatedImage finds no view to fill.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			lock (_notificationsLocker) {
				_imageNotifications.Clear();
			}
			lock (_dict) {
				try {
					// clean bitmaps for GC...
					foreach(int key in _dict.Keys.Reverse()) {
						if ((BitmapDrawable) _dict[key].Drawable != null) {
							var bd = ((BitmapDrawable) _dict[key].Drawable).Bitmap;
							if (bd != null && !bd.IsRecycled) {
								bd.Recycle();
								AndroidHelpers.LogDebug("Homeslide Adapter", "recycling bitmap");
							}
						}
						_dict[key].Dispose();
						_dict[key] = null;
					}
					
					_dict.Clear();
				} catch {}
			}
			base.Dispose (disposing);
		}
	}
}
