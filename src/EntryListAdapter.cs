using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System.Threading;
using Android.GoogleMaps;

namespace AroundMe
{
	/// <summary>
	/// Adapter for the nearby-places list. Row images load off the UI thread; when ImageManager has
	/// no image yet, the ImageView is remembered against its URL so UpdatedImage can fill it in
	/// later.
	/// </summary>
	public class EntryListAdapter : BaseAdapter<Entry>, MonoTouch.Dialog.Utilities.IImageUpdated
	{
		/// <summary>
		/// Static, so every adapter instance shares this one lock even though each has its own
		/// _imageNotifications map.
		/// </summary>
		private static object _notificationsLocker = new object();

		#region Constructors
		Activity context = null;
		public IList<Entry> Entries = null;
		DataProvider _dp = null;
		/// <summary>
		/// Maps a row ImageView to the image URL it is still waiting for. Each view holds at most
		/// one pending URL, and a new request replaces the old one.
		/// </summary>
		System.Collections.Generic.Dictionary<ImageView, string> _imageNotifications;
		
        public EntryListAdapter(Activity context, DataProvider dp)
        {
			_imageNotifications = new System.Collections.Generic.Dictionary<ImageView, string>();
			this.context = context;
			_dp = dp;
			// Holds the provider's list as it is now. NotifyDataSetChanged reads it again, so a
			// replaced list only shows up after that call.
			Entries = _dp.LocationSearchResultList;
        }
		#endregion
		#region Overrides
        public override int Count
        {
            get {
				//Return count of total records (Used by gallery controls)
				return (Entries != null ? Entries.Count : 0);
				
			}
        }
		
        public override Entry this[int position]
        {
            get {
				return Entries[position];
			}
        }
		
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
			AndroidHelpers.LogDebug ("Entrylistadapter", string.Format("Getting view postition: {0}", position));
			Entry item = Entries[position];
			 
			View view = convertView; // re-use an existing view, if one is available
			// A recycled view that is not a RelativeLayout is not treated as a row of this layout,
			// so a fresh row is inflated.
			if (convertView == null || !(convertView is RelativeLayout)) // otherwise create a new one
				view = context.LayoutInflater.Inflate(Resource.Layout.RowForCommandEntry, parent, false);

			ImageView ivEntryImage = view.FindViewById<ImageView>(Resource.Id.imgEntryImage);
			TextView txtItemText = view.FindViewById<TextView>(Resource.Id.txtEntryTitle);
			TextView txtItemNotes =  view.FindViewById<TextView>(Resource.Id.txtEntryNotes);
			TextView txtDistance = view.FindViewById<TextView>(Resource.Id.txtDistance);
			 
			txtItemText.SetText(item.Name, TextView.BufferType.Normal);
			txtItemNotes.SetText(item.ShortNotes, TextView.BufferType.Normal);

			ImageView ivFav = view.FindViewById<ImageView>(Resource.Id.imgFavourite);
			// The favourite click handler finds its entry through this tag, not through the
			// position, because a recycled row can show a different entry each time.
			ivFav.Tag = item.Id;
			if (item.Favourite)
				ivFav.SetImageResource(Resource.Drawable.faved);
			else
				ivFav.SetImageResource(Resource.Drawable.fav);
			
			//Recycle 
			if (ivEntryImage.Drawable != null && !((BitmapDrawable)ivEntryImage.Drawable).Bitmap.IsRecycled)
			{
				string url = string.Empty;
				lock (_notificationsLocker)
				{
					AndroidHelpers.LogDebug ("Entrylistadapter", "dequeueing");
					_imageNotifications.TryGetValue (ivEntryImage, out url);
				}
				
				if (!string.IsNullOrEmpty(url))
					ImageManager.Instance.DeQueueRequest(url);
				
				Bitmap bitmap = ((BitmapDrawable)ivEntryImage.Drawable).Bitmap;
				if (bitmap != null)
				{
					AndroidHelpers.LogDebug ("Entrylistadapter", "recycling");
					bitmap.Recycle();
					bitmap.Dispose();
					bitmap = null;
				}
			}
			// Stays hidden until SetImage makes it visible on the UI thread, so the old or empty
			// image is never shown.
			ivEntryImage.Visibility = ViewStates.Invisible;
			if (ivEntryImage != null && !string.IsNullOrEmpty(item.ListImageUrl))
			{
				ThreadPool.QueueUserWorkItem(state =>
        		{
					// The view waits for this URL before the request, in place of any earlier
					// entry's, so a download that finishes straight away still finds it; a cached
					// image takes it out, so no earlier callback fills the reused row.
					lock (_notificationsLocker)
						_imageNotifications[ivEntryImage] = item.ListImageUrl;
					// Passing this adapter as the callback means UpdatedImage runs once a missing
					// image has been fetched.
					Drawable image = ImageManager.Instance.GetImage(item.ListImageUrl, this);
					if (image != null)
                    {
						lock (_notificationsLocker)
							_imageNotifications.Remove(ivEntryImage);
						AndroidHelpers.LogDebug ("Entrylistadapter", string.Format("Image set form file: {0}", item.ListImageUrl));
						// A new drawable is made from the constant state so the copy stays usable
						// after the source bitmap below is recycled.
						SetImage (ivEntryImage, image.GetConstantState().NewDrawable());
						try
						{
							((BitmapDrawable)image).Bitmap.Recycle();
							image.Dispose();
						}
						catch {}
                    }
                    else
                    {
	                    // No image yet: the view stays recorded against this URL so the callback can
	                    // find it.
	                    lock (_notificationsLocker)
	                    {
							if (_imageNotifications.ContainsKey(ivEntryImage))
								_imageNotifications[ivEntryImage] = item.ListImageUrl;
							else
	                        {
	                            _imageNotifications.Add(ivEntryImage, item.ListImageUrl);
	                            AndroidHelpers.LogDebug ("Entrylistadapter", string.Format("Image list dict: {0}", _imageNotifications.Count));
	                        }
	                    }
                    }
				}
				);
			}
			else
			{
				AndroidHelpers.LogDebug ("Entrylistadapter", "Item has no list image");
			}
			// A zero or negative distance shows no text, so a reused row does not keep the previous
			// entry's distance.
			if (item.Distance > 0)
				txtDistance.Text = string.Format("{0} miles", System.Math.Round (item.Distance, 1).ToString()); 
			else
				txtDistance.Text = string.Empty;

			//Click event - only wire up if null
			if (convertView == null)
			{
				ivFav.Click += delegate(object sender, EventArgs args) {
					ImageView ivClicked = (ImageView)sender;
					// Looks in the provider's current list, which may not be the Entries snapshot;
					// a tap on an entry missing from it is ignored until the list is redrawn.
					Entry entry = _dp.LocationSearchResultList.FirstOrDefault(e=>e.Id == ((string)ivClicked.Tag));
					if (entry == null)
						return;
					entry.Favourite = !entry.Favourite;
					entry.Save();
					if (entry.Favourite)
						ivClicked.SetImageResource(Resource.Drawable.faved);
					else
						ivClicked.SetImageResource(Resource.Drawable.fav);
					ivClicked.Dispose();
					
				};
			}
			return view;
        }
		#endregion
		#region Methods
        /// <summary>
        /// Callback from ImageManager once an image is available. Only the first view waiting on
        /// that URL gets the image, and its entry is removed.
        /// </summary>
        public void UpdatedImage(Uri uri)
        {
			//Fetch image and slip it in
			Drawable image = ImageManager.Instance.GetImage(uri.AbsoluteUri, null);
			ImageView imageView = null;
			if (image != null)
			{
				AndroidHelpers.LogDebug ("Entrylistadapter", string.Format("Image set from callback: {0}", uri.AbsoluteUri));
				lock (_notificationsLocker)
				{
					if (_imageNotifications.ContainsValue(uri.AbsoluteUri))
					{
						KeyValuePair<ImageView, string> kvp;
						// A default KeyValuePair has a null Key, which is what the check below
						// relies on.
						kvp = _imageNotifications.Where(pair => pair.Value == uri.AbsoluteUri).FirstOrDefault();
						if (kvp.Key == null)
							return;
						imageView = kvp.Key;
						_imageNotifications.Remove(kvp.Key);
					}
				}
				if (imageView != null)
				{
					SetImage (imageView, image);
				}
			}
			else
			{
				AndroidHelpers.LogDebug ("Entrylistadapter", string.Format("Shouldn't be happening, callback still null image: {0}", uri.AbsoluteUri));
			}
        }
		/// <summary>
		/// Scales the bitmap to the view's measured size on the calling thread, then sets it on the
		/// UI thread. If the view has not been measured yet, the target size is 0×0.
		/// </summary>
		private void SetImage(ImageView view, Drawable drawable)
		{
			if (drawable == null)
				return;
			Bitmap bm = AndroidHelpers.SampledBitmapFromDrawable (drawable, view.MeasuredWidth, view.MeasuredHeight, false);
			context.RunOnUiThread (delegate {
				AndroidHelpers.LogDebug ("Entrylistadapter", "setting");
				view.SetImageBitmap (bm);
				view.Visibility = ViewStates.Visible;
				bm.Dispose ();
				drawable.Dispose ();
			});
		}
		
		public override long GetItemId (int position)
		{
			// The position is the id, so ids are not stable when the list changes.
			return position;
		}
		
		public override void NotifyDataSetChanged ()
		{
			Entries = _dp.LocationSearchResultList;
			base.NotifyDataSetChanged ();
		}
		
		//Get cell row at position in list
		//(Used by gallery controls)
		public Entry GetEntryItem(int position) 
		{
			// A negative position is not checked here and throws from the indexer.
			if (position < Entries.Count)
				return Entries[position];
			else
				return null; 
		}
		
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
		#endregion
	}
}
