/*
 * Builds a Google Maps overlay of pins from a list of entries, and shows a tappable callout above
 * the tapped pin that opens that entry's detail screen. The constructor turns each qualifying
 * entry into an OverlayItem and tracks the latitude and longitude bounds used by Center. It caches
 * scaled icons per URL in _icons, then calls Populate so the base class reads the items through
 * Size and CreateItem. A map tap first removes any visible callout. The base class then reports a
 * hit item through OnTap(int), which reuses one inflated callout, tags it with the item index and
 * attaches it at the item's point.
 */
using System;
using Android.App;
using Android.GoogleMaps;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Util;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

using Android.Runtime;

namespace AroundMe
{
	public class EntryItemizedOverlay : ItemizedOverlay
	{
		List<OverlayItem> _items;
		MapView _map;
		/// <summary>
		/// _entries keeps the full list passed in, while _items and _itemEntries hold only the
		/// entries that got a pin, so an item index must be resolved through _itemEntries, not
		/// _entries.
		/// </summary>
		IList<Entry> _entries;
		// The entry of each item in _items, at the same index.
		List<Entry> _itemEntries = new List<Entry>();
		Context _context;
		View _flyout;
		Drawable _marker;
		Dictionary<string,BitmapDrawable> _icons = new Dictionary<string,BitmapDrawable>();
		/// <summary>
		/// The bounds start at opposite extremes so the first point sets both; with no entries they
		/// stay put and Center gives (0, 0), since Int32.MaxValue + Int32.MinValue is -1 and -1 / 2
		/// is 0 in integer division.
		/// </summary>
		int _minLat = Int32.MaxValue;
		int _maxLat = Int32.MinValue;
		int _minLon = Int32.MaxValue;
		int _maxLon = Int32.MinValue;
		
        public EntryItemizedOverlay (Context context, IList<Entry> entries, Drawable marker, MapView map) : base(marker)
        {
			//Create a new overlay with markers and text for the supplied list of locations
			_context = context;
			_map = map;
			_items = new List<OverlayItem>();
			_entries = entries;
			_marker = marker;
			
			//Virutal pins - anchor the tip
            BoundCenterBottom(marker);
			
			//Loop through locations and create pins
			foreach (var entry in _entries)
			{
				// Degrees are scaled to the integer microdegrees GeoPoint takes, truncating toward
				// zero; a latitude of 51.5 becomes 51500000.
				GeoPoint p = new GeoPoint((int)(entry.Latitude * 1E6), (int)(entry.Longitude * 1E6));
				// The title is the name plus the distance to one decimal, as in "Cafe 2.3 miles"
				// for 2.345; a distance of zero or less leaves only the name and a trailing space.
				string text = string.Format("{0} {1}", entry.Name, entry.Distance > 0 ? string.Format("{0} miles", entry.Distance.ToString("#0.0")) : string.Empty);
				OverlayItem overlayItem = new OverlayItem(p, text, null);
				
				//find out bounds
				_minLat = Math.Min(_minLat, p.LatitudeE6);
				_maxLat = Math.Max(_maxLat, p.LatitudeE6);
				_minLon = Math.Min(_minLon, p.LongitudeE6);
				_maxLon = Math.Max(_maxLon, p.LongitudeE6);
				p.Dispose();
				
				// Only entries with a pin image URL become items, though the bounds above already
				// include every entry.
				if (!string.IsNullOrEmpty(entry.PinImageUrl))
				{
					string key = entry.PinImageUrl;
					// Entries sharing a URL share one cached BitmapDrawable, so each icon is built
					// once.
					if (_icons.ContainsKey(key))
					{
						overlayItem.SetMarker (_icons[key]);
					}
					else if (!string.IsNullOrEmpty(key))
					{
						// When no image comes back, the item keeps the default marker given to the
						// base constructor.
						Drawable image = ImageManager.Instance.GetImage(key, null);
						if (image != null)
						{
							Bitmap bitmap = AndroidHelpers.SampledBitmapFromDrawable(image, 45, 45, false);
							// A failure while building the icon is swallowed, and the item is
							// still added with whatever marker it had.
							try 
							{
								BitmapDrawable drawable = new BitmapDrawable(bitmap);
								
								AndroidHelpers.ResizeBitmapDrawable(45, 45, ref drawable);
								drawable.SetBounds (0,0,drawable.IntrinsicWidth, drawable.IntrinsicHeight);
								ItemizedOverlay.BoundCenterBottom(drawable); //Anchor tip
								overlayItem.SetMarker(drawable);
								_icons.Add (key, drawable);
							}
							catch {}
						}
					}
					// Items and their entries are appended together so the same index finds both.
					_items.Add(overlayItem);
					_itemEntries.Add(entry);
				}
			}
			// Populate comes after every item is added, since the base class then reads them
			// through Size and CreateItem.
			Populate();
        }

		protected override Java.Lang.Object CreateItem(int i)
		{
			return _items[i];
		}

        public override int Size()
        {
            return _items.Count();
        }
		
        /// <summary>
        /// Both Draw overrides pass false for shadow whatever is asked, so no marker shadows are
        /// drawn.
        /// </summary>
        public override void Draw (Canvas canvas, MapView mapView, bool shadow)
        {
            base.Draw (canvas, mapView, false);
        }

		public override bool Draw (Canvas canvas, MapView mapView, bool shadow, long when)
		{
			return base.Draw (canvas, mapView, false, when);
		}

		public override bool OnTap (GeoPoint p, MapView mapView)
		{
			//Remove callout when tapped outside the call out area
			if (_flyout != null)
				mapView.RemoveView(_flyout);
			
			// The base call finds the hit item, if any, and calls OnTap(int), which puts the
			// callout back up.
			return base.OnTap (p, mapView);
		}
		
        protected override bool OnTap(int index)
		{
			RelativeLayout flyoutClick;
			// The callout and its click handler are created once per overlay; later taps only move
			// it, taking it off the map first because a view can have only one parent.
			if (_flyout == null)
			{
				_flyout = View.Inflate (_context, Resource.Layout.RowForMap, null);
				flyoutClick = _flyout.FindViewById<RelativeLayout>(Resource.Id.rlSearchLocationMap);
				flyoutClick.Click += delegate(object sender, EventArgs e) {
					RelativeLayout rl = sender as RelativeLayout;
					//Select the entry clicked
					int poi = (int)rl.Tag;
					Intent detail = new Intent(_context, typeof(ItemDetail));
					// The tag holds the item index, so the entry comes from the list kept beside
					// _items.
					detail.PutExtra("EntryId", _itemEntries[poi].Id);
					_context.StartActivity(detail);
				};
			}
			else
				_map.RemoveView(_flyout);
			
			flyoutClick = _flyout.FindViewById<RelativeLayout>(Resource.Id.rlSearchLocationMap);
			// The click handler reads this index back from the tag, so it follows whichever item
			// was tapped last.
			flyoutClick.Tag = index;
			flyoutClick.Dispose();
			
			TextView txtEntryTitle = (TextView)_flyout.FindViewById(Resource.Id.txtEntryTitle);
			txtEntryTitle.Text = _items[index].Title;
			txtEntryTitle.Dispose();
			
			//Create view specific layout param
			var layoutParam = new MapView.LayoutParams(
				//Have adjust the display manually or it appears in the wrong position
				ViewGroup.LayoutParams.WrapContent,
				ViewGroup.LayoutParams.WrapContent, 
				            _items[index].Point, 			//Geo point for overlay
				            15,
			            	-AndroidHelpers.GetPixels (45),				//X correction
				            81				//Center align it
			            	);
			 
			 //Attach view to map
			_map.AddView(_flyout, layoutParam);
			
			//Dispose
			layoutParam.Dispose();
			
			return true;
		}
		
		public override GeoPoint Center{
			get { 
				return new GeoPoint((_maxLat + _minLat) / 2, (_maxLon + _minLon) / 2);
			}
		}
		
		/// <summary>
		/// Releases the items, callout, cached icons and default marker before the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			foreach (OverlayItem item in _items)
				item.Dispose ();
			
			if (_flyout != null)
				_flyout.Dispose();
			if (_icons != null)
				foreach (var kvp in _icons)
					if (kvp.Value != null)
						kvp.Value.Dispose();
			_marker.Dispose ();
			base.Dispose (disposing);
		}
	}
}
