/*
 * Binds a list of event dates to Android list rows. Each row shows texts, a favourite icon and a
 * calendar button, and loads its entry's list image through ImageManager. GetView reuses inflated
 * rows through a ViewHolder kept in the view's Tag. It records, in a locked dictionary, which
 * unescaped image URL each row view is waiting for. UpdatedImage is the IImageUpdated callback: it
 * looks up the waiting view by that URL, removes it, and sets the bitmap on the UI thread if the
 * row still wants that URL. Favourite clicks save the entry and redraw the list, the calendar
 * button opens the system event editor, and Refresh swaps in a new list.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AroundMe.Framework;
using AroundMe.Framework.CustomViews;
using AroundMe.Library;
using AroundMe.Library.AroundMeWebReference;
using Java.Lang;
using Java.Util;
using MonoTouch.Dialog.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AroundMe
{
    /// <summary>
    /// List adapter for event dates in start-date order; a date header row is shown whenever a
    /// row's start falls on a later day than the previous row's, so the list must be sorted by
    /// EventStart for grouping to work.
    /// </summary>
    class EventsAdapter : BaseAdapter, IImageUpdated
    {
        /// <summary>
        /// Caches a row's child views and its current image URL, so FindViewById runs only once per
        /// inflated view. It derives from Java.Lang.Object because View.Tag holds Java objects.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView tvEventName;
            public TextView tvEntryName;
            public TextView tvDateRow;
            public TextView tvEventIntro;
            public ImageView ivEntryImage;
            public LinearLayout llBuffer;
            public Button btnAddCalendar;
            public ImageView ivFavourite;
            /// <summary>
            /// Unescaped URL the row was last bound to. UpdatedImage compares against it, so a late
            /// download for a row that has since been rebound to another event is not shown there.
            /// </summary>
            public string imageUrl;
        }

        private EventsScreen _activity;
        private IList<EventDates> _datesList;
        /// <summary>
        /// _startDate and _endDate are overwritten at the top of each GetView call and read only
        /// within that call.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Maps each row view to the unescaped URL it is waiting for. It is read and written only
        /// under _entryUpdatesLocker, because the UpdatedImage callback works on it as well as
        /// GetView.
        /// </summary>
        private Dictionary<View, string> _entryUpdates;
        /// <summary>
        /// The lock object is static, so every EventsAdapter instance shares one lock.
        /// </summary>
        private static object _entryUpdatesLocker = new object();

        public EventsAdapter(EventsScreen activity, IList<EventDates> datesList)
        {
            _activity = activity;
            _datesList = datesList;
            _entryUpdates = new Dictionary<View, string>();
        }

        /// <summary>
        /// Rows are read from _datesList by position, so no item object or id is exposed.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) { return null; }

        public override long GetItemId(int position) { return 0; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; //Recycled view
            var ev = _datesList[position].Event;
            var linkedEntry = _datesList[position].Event.Entry;
            _startDate = _datesList[position].EventStart;
            _endDate = _datesList[position].EventEnd;

            ViewHolder holder;
            if (convertView == null) // no view to re-use, create new
            {     
                view = _activity.LayoutInflater.Inflate(Resource.Layout.EventsList_RowLayout, parent, false);

                holder = new ViewHolder();
                holder.llBuffer = view.FindViewById<LinearLayout>(Resource.Id.EventsList_rowBuffer);
                holder.tvDateRow = view.FindViewById<TextView>(Resource.Id.EventsList_rowDateRow);
                holder.tvEventName = view.FindViewById<TextView>(Resource.Id.EventsList_rowEventName);
                holder.tvEntryName = view.FindViewById<TextView>(Resource.Id.EventsList_rowEntryName);
                holder.tvEventIntro = view.FindViewById<TextView>(Resource.Id.EventsList_rowIntro);
                holder.ivEntryImage = view.FindViewById<ImageView>(Resource.Id.EventsList_rowEntryImage);
                holder.ivFavourite = view.FindViewById<ImageView>(Resource.Id.EventsList_rowEntryImageFavourite);
                holder.btnAddCalendar = view.FindViewById<Button>(Resource.Id.EventsList_rowAddCalenderButton);

                // The button's intent relies on CalendarContract, which is only available from Ice
                // Cream Sandwich, so older devices hide the button.
                if (Build.VERSION.SdkInt < BuildVersionCodes.IceCreamSandwich)
                {
                    holder.btnAddCalendar.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Handlers are attached once per inflated view, not per bind. They therefore
                    // read the row from the Tag refreshed at every bind rather than capturing
                    // position, so a recycled view always acts on the row it currently shows.
                    holder.btnAddCalendar.Click += (sender, e) =>
                    {
                        var dateClicked = _datesList[(int)((Button)sender).Tag];
                        AddToCalendar(dateClicked.Event.Name, dateClicked.Event.ShortNotes, dateClicked.EventStart, dateClicked.EventEnd);
                    };
                }

                holder.ivFavourite.Click += (sender, e) =>
                {
                    var ivFavClicked = (ImageView)sender;
                    // The Tag holds the bound entry's Id, and the lookup takes the first date
                    // whose event has that EntryID. NotifyDataSetChanged then rebinds the visible
                    // rows from the data.
                    var dateInfo = _datesList.FirstOrDefault(date => date.Event.EntryID == ((string)ivFavClicked.Tag));
                    var linkEntry = dateInfo.Event.Entry;                    
                    linkEntry.Favourite = !linkEntry.Favourite;
                    linkEntry.Save();
                    if (linkEntry.Favourite)
                    {
                        ivFavClicked.SetImageResource(Resource.Drawable.icon_Favourites);
                    }
                    else
                    {
                        ivFavClicked.SetImageResource(Resource.Drawable.icon_Favourites_Empty);
                    }
                    this.NotifyDataSetChanged();
                };

                // Only new views get a holder here; recycled views reuse the one stored in their
                // Tag below.
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            // The URL is unescaped so it matches the form UpdatedImage derives from the callback
            // Uri; for example, "%20" becomes a space in both.
            var imageUrl = Uri.UnescapeDataString(linkedEntry.ListImageUrl);
            // The first row always gets a header plus the top buffer; later rows get a header only
            // when the start falls on a later day than the row above, e.g. 3rd then 3rd gives no
            // header, 3rd then 4th does.
            if (position == 0)
            {
                holder.tvDateRow.Text = "\t" + _startDate.ToShortDateString();
                holder.tvDateRow.Visibility = ViewStates.Visible;
                holder.llBuffer.Visibility = ViewStates.Visible;
            }
            else if (_startDate.Date > _datesList[position - 1].EventStart.Date)
            {
                holder.tvDateRow.Text = "\t" + _startDate.ToShortDateString();
                holder.tvDateRow.Visibility = ViewStates.Visible;
                holder.llBuffer.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.tvDateRow.Visibility = ViewStates.Gone;
                holder.llBuffer.Visibility = ViewStates.Gone;
            }
            holder.imageUrl = imageUrl;
            holder.tvEventName.Text = ev.Name;
            holder.tvEntryName.Text = linkedEntry.Name;
            // For example, a start on 3 May and an end on 5 May give "03/May - 05/May", with the
            // short notes on the next line. The month abbreviation follows the current culture.
            holder.tvEventIntro.Text = _startDate.ToString("dd/MMM") + " - " + _endDate.ToString("dd/MMM") + "\n" + ev.ShortNotes;
            // Both tags are reset on every bind, because the click handlers were attached when the
            // view was first inflated.
            holder.ivFavourite.Tag = linkedEntry.Id;
            holder.btnAddCalendar.Tag = position;

            if (linkedEntry.Favourite)
            {
                holder.ivFavourite.SetImageResource(Resource.Drawable.icon_Favourites);
            }
            else
            {
                holder.ivFavourite.SetImageResource(Resource.Drawable.icon_Favourites_Empty);
            }

            // Cancels any image request still pending for this recycled view, then frees the old
            // bitmap's native memory. Only a visible image is a bitmap of this adapter's own; a
            // hidden row still holds the shared placeholder, which must not be recycled.
            if (holder.ivEntryImage.Drawable != null && !((BitmapDrawable)holder.ivEntryImage.Drawable).Bitmap.IsRecycled)
            {
                // TryGetValue leaves null when the view has no pending entry, and the
                // IsNullOrEmpty check below covers that case as well as an empty string.
                var requestToRemove = string.Empty;
                lock (_entryUpdatesLocker)
                {
                    _entryUpdates.TryGetValue(view, out requestToRemove);
                }

                if (!string.IsNullOrEmpty(requestToRemove))
                {
                    // Drops the pending download this view was waiting for under its previous row.
                    ImageManager.Instance.DeQueueRequest(requestToRemove);
                }

                var bitmap = ((BitmapDrawable) holder.ivEntryImage.Drawable).Bitmap;
                if (bitmap != null && holder.ivEntryImage.Visibility == ViewStates.Visible)
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                    bitmap = null;               
                }
            }

            // Reset to the placeholder before loading, and after the old bitmap is freed, so a
            // recycled row never shows the previous event's picture.
            holder.ivEntryImage.SetImageResource(Resource.Drawable.placeholder);
            // The image stays invisible until a real bitmap is set. The recycle check above relies
            // on this visibility the next time the view is reused.
            holder.ivEntryImage.Visibility = ViewStates.Invisible;

            if (holder.ivEntryImage != null && !string.IsNullOrEmpty(linkedEntry.ListImageUrl))
            {
                // The view waits for its URL before the request, so a download that finishes
                // straight away still finds it; a cached image takes it out again.
                lock (_entryUpdatesLocker)
                {
                    _entryUpdates[view] = imageUrl;
                }
                // Passing this registers the adapter for the callback. A non-null result is
                // available at once; null means the image will arrive later through UpdatedImage.
                var drawable = ImageManager.Instance.GetImage(linkedEntry.ListImageUrl, this);
                if (drawable != null)
                {
                    lock (_entryUpdatesLocker)
                    {
                        _entryUpdates.Remove(view);
                    }
                    // SetImage gets a separate drawable built from the returned one's constant
                    // state. The returned drawable is then recycled and disposed, and any
                    // exception from that step is ignored.
                    SetImage(view, drawable.GetConstantState().NewDrawable());
                    try
                    {
                        ((BitmapDrawable)drawable).Bitmap.Recycle();
                        drawable.Dispose();
                    }
                    catch { }
                }
                else
                {
                    // On a miss the row stays registered for imageUrl, and the entry is added
                    // again if it is no longer present, so UpdatedImage can find the row when the
                    // download arrives.
                    lock (_entryUpdatesLocker)
                    {
                        if (_entryUpdates.ContainsKey(view))
                        {
                            _entryUpdates[view] = imageUrl;
                        }
                        else
                        {
                            _entryUpdates.Add(view, imageUrl);
                        }
                    }
                }
            }

            return view;
        }

        public override int Count
        {
            get { return _datesList.Count; }
        }

        /// <summary>
        /// Replaces the backing list and redraws; Count and every position read from the new list
        /// afterwards.
        /// </summary>
        public void Refresh(IList<EventDates> refreshData)
        {
            _datesList = refreshData;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Java Calendar months are zero-based, hence Month - 1; for example, May (5) becomes 4.
        /// Seconds are not set from the DateTime values.
        /// </summary>
        private void AddToCalendar(string evName, string evNotes, DateTime evStart, DateTime evEnd)
        {
            var beginTime = Java.Util.Calendar.GetInstance(Java.Util.Locale.English);
            beginTime.Set(evStart.Year, evStart.Month - 1, evStart.Day, evStart.Hour, evStart.Minute);
            var endTime = Java.Util.Calendar.GetInstance(Java.Util.Locale.English);
            endTime.Set(evEnd.Year, evEnd.Month - 1, evEnd.Day, evEnd.Hour, evEnd.Minute);

            // An ACTION_EDIT intent with the event item type opens the calendar's event editor
            // prefilled with the title, description and begin/end epoch milliseconds. The user
            // then confirms the save.
            var intent = new Intent(Intent.ActionEdit);
            intent.SetData(CalendarContract.ContentUri);
            intent.SetType("vnd.android.cursor.item/event");
            intent.PutExtra("title", evName);
            intent.PutExtra("description", evNotes);
            intent.PutExtra("beginTime", beginTime.TimeInMillis);
            intent.PutExtra("endTime", endTime.TimeInMillis);
            _activity.StartActivity(intent);
        }

        public void UpdatedImage(Uri returnedImageUrl)
        {
            // The image is fetched again with a null callback, and the URL is unescaped so it
            // compares equal to the values GetView stored.
            var drawable = ImageManager.Instance.GetImage(returnedImageUrl.AbsoluteUri, null);
            var UnEscapedImagePath = Uri.UnescapeDataString(returnedImageUrl.AbsoluteUri);

            var kvp = new KeyValuePair<View, string>();
            if (drawable != null)
            {
                lock (_entryUpdatesLocker)
                {
                    if (_entryUpdates.ContainsValue(UnEscapedImagePath))
                    {
                        // Only the first view waiting for this URL is taken and removed, so one
                        // callback serves one row.
                        kvp = _entryUpdates.Where(kvp1 => kvp1.Value == UnEscapedImagePath).FirstOrDefault();
                        if (kvp.Key == null) return;
                        _entryUpdates.Remove(kvp.Key);
                    }
                }
                if(kvp.Key != null)
                {
                    var rowView = kvp.Key;
                    var holder = (ViewHolder)rowView.Tag;
                    var iView = holder.ivEntryImage;
                    // The bitmap is scaled to the image view's measured size before it is posted
                    // to the UI thread.
                    var bm = AndroidHelpers.SampledBitmapFromDrawable(drawable, iView.MeasuredWidth, iView.MeasuredHeight);

                    // A view may have been rebound after it registered. Its holder's current URL
                    // must still match, or the image is dropped.
                    if (UnEscapedImagePath == holder.imageUrl)
                    {
                        _activity.RunOnUiThread(delegate
                        {
                            iView.SetImageBitmap(bm);
                            iView.Visibility = ViewStates.Visible;
                            bm.Dispose();
                            drawable.Dispose();
                        });
                    }
                }
            }
            else
            {
                // With no image, the waiting entry is still removed so the row is not matched
                // later, and its placeholder stays invisible.
                lock (_entryUpdatesLocker)
                {
                    if (_entryUpdates.ContainsValue(UnEscapedImagePath))
                    {
                        kvp = _entryUpdates.Where(kvp1 => kvp1.Value == UnEscapedImagePath).FirstOrDefault();
                        if (kvp.Key == null) return;
                        _entryUpdates.Remove(kvp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Used for immediate hits in GetView, where the view was bound moments before, so no URL
        /// check is made. The bitmap is sized to the row view's measured size, not the image
        /// view's.
        /// </summary>
        private void SetImage(View view, Drawable drawable)
        {
            if (drawable == null)
            {
                return;
            }
            // A null drawable returns early. Otherwise the scaled bitmap is built here, and only
            // setting it, making the view visible and disposing run on the UI thread.
            var bm = AndroidHelpers.SampledBitmapFromDrawable(drawable, view.MeasuredWidth, view.MeasuredHeight);

            _activity.RunOnUiThread(delegate
            {
                var holder = (ViewHolder)view.Tag;
                var iView = holder.ivEntryImage;
                iView.SetImageBitmap(bm);
                iView.Visibility = ViewStates.Visible;

                bm.Dispose();
                drawable.Dispose();
            });
        }
    }
}
