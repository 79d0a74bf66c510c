/*
 * Map overlay holding one draggable pin. A touch down on the pin removes it from the overlay and
 * shows a separate ImageView in its place. Move events reposition that image, and on release a new
 * item is added at the released point. onPinPositionMoved then fires with the new GeoPoint. The
 * touch offsets recorded on down keep the pin under the same part of the finger during the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Bitmap = Android.Graphics.Bitmap;
using Android.Graphics.Drawables;
using Android.GoogleMaps;
using Android.Content;
using Android.App;
using Android.Views;

namespace AroundMe
{
    class PinItemOverlay : ItemizedOverlay
    {
        
        private List<OverlayItem> _items;
        private MapView _map;
        private Context _context;
        private Drawable _marker;
        private OverlayItem _inDrag=null;
        /// <summary>
        /// Distance in pixels from the pin's anchor point to where the finger first touched it;
        /// used during Move and Up.
        /// </summary>
        private int xDragTouchOffset = 0;
        private int yDragTouchOffset = 0;


        /// <summary>
        /// Half the drag image width and its full height, so the image's bottom centre sits on the
        /// target point like the marker.
        /// </summary>
        int xDragImageOffset;
        int yDragImageOffset;
        private ImageView _dragImage;

        /// <summary>
        ///   Event for when a user finishes dragging the pin around the map
        /// </summary>
        public event PinPositionMoved onPinPositionMoved;

        /// <summary>
        ///   EventArgs used in the onPinPositionMoved event
        /// </summary>
        public class PinPositionMovedEventArgs : EventArgs
        {
            public GeoPoint PinPostion {get; set;}

            public PinPositionMovedEventArgs(GeoPoint point)
            {
                PinPostion = point;
            }
        }

        /// <summary>
        ///   Event delegate used for when the user has finsihed dragging the pin arround the map.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event arguments</param>
        public delegate void PinPositionMoved(object sender, PinPositionMovedEventArgs e);


        /// <summary>
        ///   Main constructor for the pin overlay
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="marker">Drawable.  Usally provided from Resources.GetDrawable(Resource.Drawable.pin)</param>
        /// <param name="map">MapView</param>
        public PinItemOverlay(Context context, Drawable marker, MapView map, GeoPoint pinLocation) 
            : base(marker)
        {
            _context = context;
            _map = map;
            _items = new List<OverlayItem>();
            _marker = marker;
            
            // The hosting activity's layout must hold an ImageView with id drag_map inside a
            // RelativeLayout, since setDragImagePosition casts its layout params.
            _dragImage = ((Activity)_context).FindViewById<ImageView>(Resource.Id.drag_map);
            xDragImageOffset = _dragImage.Drawable.IntrinsicWidth / 2;
            yDragImageOffset = _dragImage.Drawable.IntrinsicHeight ;

            GeoPoint p = new GeoPoint(pinLocation.LatitudeE6, pinLocation.LongitudeE6);
            string title = "Pin";
            OverlayItem item = new OverlayItem(p, title, null);
            item.SetMarker(_marker);
            // Sets the marker bounds so its bottom centre sits on the GeoPoint, which HitTest
            // relies on when hit-testing touches.
            ItemizedOverlay.BoundCenterBottom(_marker);
            _items.Add(item);
            // Populate must follow every change to _items so the base overlay reads the new Size
            // and CreateItem results.
            this.Populate();
        }
        
        protected override Java.Lang.Object CreateItem(int i) {
            return _items[i];
        }
        
        public override int Size() {
            return _items.Count();
        }
   
        /// <summary>
        /// Both Draw overrides pass shadow false, so the pin is drawn with no shadow.
        /// </summary>
        public override void  Draw(Canvas canvas, MapView mapView, bool shadow)
        {
            base.Draw(canvas, mapView, false);
        }

        public override bool Draw(Canvas canvas, MapView mapView, bool shadow, long when)
        {
            return base.Draw(canvas, mapView, false, when);
        }

        protected override bool OnTap(int index)
        {
            return base.OnTap(index);
        }

        public override bool OnTouchEvent(MotionEvent e, MapView mapView)
        {

            MotionEventActions action = e.Action;
            int x = (int)e.GetX();
            int y = (int)e.GetY();
            bool result = false;
            if (action ==  MotionEventActions.Down)
            {
                // The loop breaks after its first pass, so only the first item is hit-tested; the
                // constructor adds exactly one.
                foreach (OverlayItem item in _items)
                {
                    Point p = new Point(0, 0);
                    _map.Projection.ToPixels(item.Point, p);
                    // HitTest takes the touch relative to the pin's pixel position; for a pin at
                    // (100,200) and a touch at (110,190) it gets (10,-10).
                    if (HitTest(item, _marker, x - p.X, y - p.Y) == true)
                    {
                        result = true;  
                        _inDrag = item;
                        // Removing the item inside foreach is followed by break, so the enumerator
                        // is not advanced afterwards.
                        _items.Remove(item);
                        Populate();

                        // Offsets are zeroed so the first placement puts the drag image exactly
                        // over the pin's pixel point.
                        xDragTouchOffset = 0;
                        yDragTouchOffset = 0;

                        setDragImagePosition(p.X, p.Y);
                        _dragImage.Visibility = ViewStates.Visible;

                        // In the example, offsets become (10,-10); a later move to (150,250)
                        // places the image as if the pin were at (140,260).
                        xDragTouchOffset = x - p.X;
                        yDragTouchOffset = y - p.Y;
                    }
                    break;
                }
            }
            else
                if (action == MotionEventActions.Move)   // If were in the middle of dragging the pin
                {
                    if (_inDrag != null)
                    {
                        setDragImagePosition(x, y);
                        result = true;
                    }
                }
                else
                    if (action == MotionEventActions.Up)  // Just finished dragging the thing
                    {
                        if (_inDrag != null)
                        {
                            Log.Debug("PinOverlay", "Up 1");

                            _dragImage.Visibility = ViewStates.Gone;

                            // Subtracting the touch offsets converts back to the pin's anchor
                            // point, so the pin lands where the drag image showed it.
                            GeoPoint p = _map.Projection.FromPixels(x - xDragTouchOffset, y - yDragTouchOffset);
                            // The new item gets no SetMarker call, unlike the constructor's item.
                            OverlayItem item = new OverlayItem(p, _inDrag.Title, _inDrag.Snippet);
                            _items.Add(item);
                            Populate();
                            _inDrag = null;

                            Log.Debug("PinOverlay", "Up 2");

                            if (onPinPositionMoved != null)
                            {
                                PinPositionMovedEventArgs data = new PinPositionMovedEventArgs(p);
                                onPinPositionMoved.Invoke(this, data);
                            }
                            Log.Debug("PinOverlay", "Up 3");
                        }
                    }
            
            // Touches not used by the drag go on to the base overlay, so map panning still works.
            return result || base.OnTouchEvent(e, mapView);
        }

        private void setDragImagePosition(int x, int y)
        {
            RelativeLayout.LayoutParams lp = (RelativeLayout.LayoutParams)_dragImage.LayoutParameters;
            // Margins are relative to the RelativeLayout, which must share the map's pixel origin
            // for the image to line up with the pin.
            lp.SetMargins(x - xDragImageOffset - xDragTouchOffset, y - yDragImageOffset - yDragTouchOffset, 0, 0);
            _dragImage.LayoutParameters = lp;
        }
    }
}
