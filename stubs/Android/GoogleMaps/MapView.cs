// Stand-in of the Google Maps v1 add-on for the AroundMe app: the map view (overlays, centre, zoom, child views; no tiles).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.GoogleMaps
{
	public class MapView : ViewGroup
	{
		const int TouchSlop = 8;
		readonly OverlayList overlays = new OverlayList ();
		int centerLatE6, centerLonE6;
		int downX, downY;
		bool tapping;

		public MapView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Controller = new MapController (this);
			Projection = new Projection (this);
			ZoomLevel = MapController.MinZoom;
		}

		public IList<Overlay> Overlays {
			get { return overlays; }
		}

		public MapController Controller { get; private set; }

		// Always reads the map's current centre, zoom and size.
		public Projection Projection { get; private set; }

		public int ZoomLevel { get; internal set; }

		public GeoPoint MapCenter {
			get { return new GeoPoint (centerLatE6, centerLonE6); }
		}

		internal void SetCenter (int latE6, int lonE6)
		{
			centerLatE6 = latE6;
			centerLonE6 = lonE6;
		}

		// The laid-out size, or the screen's before layout.
		internal int ViewWidth {
			get { return Width > 0 ? Width : Android.Host.Device.ScreenWidth; }
		}

		internal int ViewHeight {
			get { return Height > 0 ? Height : Android.Host.Device.ScreenHeight; }
		}

		// Touches go to the overlays, topmost first; one that nobody takes and that stays put is a tap.
		public override bool DispatchTouchEvent (MotionEvent e)
		{
			var list = overlays.Snapshot ();
			for (int i = list.Length - 1; i >= 0; i--) {
				if (list [i].OnTouchEvent (e, this)) {
					tapping = false;
					return true;
				}
			}
			int x = (int)e.GetX (), y = (int)e.GetY ();
			if (e.Action == MotionEventActions.Down) {
				tapping = true;
				downX = x;
				downY = y;
			} else if (e.Action == MotionEventActions.Move) {
				// Moving only cancels the tap, and the map never pans, unlike the add-on's
				// MapView, which scrolls its centre with the finger.
				if (Math.Abs (x - downX) > TouchSlop || Math.Abs (y - downY) > TouchSlop)
					tapping = false;
			} else if (e.Action == MotionEventActions.Up && tapping) {
				tapping = false;
				Tap (x, y);
			}
			return true;
		}

		void Tap (int x, int y)
		{
			GeoPoint p = Projection.FromPixels (x, y);
			var list = overlays.Snapshot ();
			for (int i = list.Length - 1; i >= 0; i--)
				if (list [i].OnTap (p, this))
					return;
		}

		// The device's maptap: a finger on the middle of the item's marker.
		public bool TapItem (int overlayIndex, int itemIndex)
		{
			var list = overlays.Snapshot ();
			if (overlayIndex < 0 || overlayIndex >= list.Length)
				return false;
			var overlay = list [overlayIndex] as ItemizedOverlay;
			if (overlay == null || itemIndex < 0 || itemIndex >= overlay.Items.Length)
				return false;
			OverlayItem item = overlay.Items [itemIndex];
			Point at = Projection.ToPixels (item.Point, null);
			Rect b = overlay.MarkerOf (item).Bounds;
			Tap (at.X + (b.Left + b.Right) / 2, at.Y + (b.Top + b.Bottom) / 2);
			return true;
		}

		public override void Describe (List<string> lines, string indent)
		{
			int at = lines.Count + 1;
			base.Describe (lines, indent);
			var own = new List<string> ();
			own.Add (string.Format ("{0}  centre {1} zoom {2}", indent, MapCenter, ZoomLevel));
			var list = overlays.Snapshot ();
			for (int i = 0; i < list.Length; i++) {
				own.Add (string.Format ("{0}  overlay {1} {2}", indent, i, list [i].GetType ().Name));
				list [i].Describe (own, indent + "    ");
			}
			foreach (var c in Children) {
				var lp = c.LayoutParameters as LayoutParams;
				if (lp != null && lp.Point != null)
					own.Add (string.Format ("{0}  child {1} at {2}", indent, c.GetType ().Name, lp.Point));
			}
			lines.InsertRange (at, own);
		}

		// The app changes the list from worker threads while the UI thread walks it.
		sealed class OverlayList : System.Collections.ObjectModel.Collection<Overlay>
		{
			protected override void InsertItem (int index, Overlay item) { lock (this) base.InsertItem (index, item); }
			protected override void RemoveItem (int index) { lock (this) base.RemoveItem (index); }
			protected override void SetItem (int index, Overlay item) { lock (this) base.SetItem (index, item); }
			protected override void ClearItems () { lock (this) base.ClearItems (); }

			public Overlay[] Snapshot ()
			{
				lock (this) {
					var a = new Overlay[Count];
					CopyTo (a, 0);
					return a;
				}
			}
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public GeoPoint Point;

			/// <summary>
			/// The x and y offsets and the alignment are ignored; the add-on uses them to offset
			/// and align the child from its point.
			/// </summary>
			public LayoutParams (int width, int height, GeoPoint point, int x, int y, int alignment) : base (width, height)
			{
				Point = point;
			}
		}
	}
}
