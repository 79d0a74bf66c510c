/*
 * Shows the shared DataProvider's search results on a map, along with an overlay for the user's
 * location and a pin that can be dragged. OnCreate styles the views and wires up the buttons.
 * OnStart then either queues RefreshSearchResults on a pool thread, when no results exist yet, or
 * calls SetUpMap to centre on the search origin. RefreshSearchResults fills the results under
 * _resultLocker and calls RefreshMap, which builds a new EntryItemizedOverlay and swaps it in on
 * the UI thread. SetMapZoom then fits the view to the search type. Toggle buttons, location fixes
 * and pin moves change DataProvider state and queue further refreshes, while the lifecycle methods
 * start and stop location updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.GoogleMaps;
using AMDataLayer;
using System.Threading;
using Android.Content.PM;

namespace AroundMe
    {
    [Activity (Label = "ResultsMap", Theme="@android:style/Theme.NoTitleBar")]
    public class ResultsMap : MapActivity, ILocationListener
        {
        /// <summary>
        /// Both RefreshSearchResults and RefreshMap take this lock, and RefreshMap nests inside the
        /// first. Monitor locks are re-entrant on the same thread, so the nesting does not block.
        /// </summary>
        object _resultLocker = new object ();
        /// <summary>
        /// This is the singleton returned by DataProvider.GetInstance. SearchType, the flags and
        /// the result list all live there and are read throughout this class.
        /// </summary>
        DataProvider _dp;
        Button[] _switchButtons;
        MapView _mvSearchResults;
        MyLocationOverlay _myLocationOverlay;
        /// <summary>
        /// This is the overlay currently drawn for the results, replaced on every RefreshMap.
        /// SetZoom and SetZoomWithCenter read its Center and spans, and SetZoomWithCenter
        /// dereferences it without a null check.
        /// </summary>
        EntryItemizedOverlay _entriesOverlay;
        /// <summary>
        /// A null value means no pin is shown. CreatePin sets it and adds it to the map's overlays,
        /// and resetPin and OnRestart remove it and set it back to null.
        /// </summary>
        PinItemOverlay _pio;
        ImageButton _btnMyLocation;
        ImageButton _btnPinLocation;
        ImageButton _btnFavourites;
        Location _lastLocation;
        View _vMapButtons;
        /// <summary>
        /// A non-null value means continuous updates were requested. OnResume restarts them,
        /// OnPause and OnStop remove them, and OnRestart clears it outside MyLocation searches.
        /// </summary>
        LocationManager _locationManger;
        ProgressDialog _progressDiag;
        ImageView _pin;
        /// <summary>
        /// Set from the "hsType" intent extra, or "" when that extra is absent. RefreshMap matches
        /// it against HomeSlider.Type when there are no results.
        /// </summary>
        string _typeFlag;

        protected override void OnCreate (Bundle bundle)
            {
            base.OnCreate (bundle);

            // Portrait is locked only on Kitkat and later. Older versions keep their default
            // orientation.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            SetContentView (Resource.Layout.ResultsMap);
            // This must be assigned before setColors and SetSwitchButtons, because both read
            // _dp.CurrentConfiguration.
            _dp = DataProvider.GetInstance ();

            setColors ();
            // SetSwitchButtons assigns _btnFavourites, so it has to run before the "F" branch
            // below uses that field.
            SetSwitchButtons ();

            // create map
            _mvSearchResults = FindViewById<MapView> (Resource.Id.mvSearchResults);
            _mvSearchResults.Clickable = true;
            // This is a starting zoom only. SetMapZoom refits the view once the results overlay
            // exists.
            _mvSearchResults.Controller.SetZoom (10);
            
            _typeFlag = Intent.GetStringExtra ("hsType") ?? "";

            // For "F", the flag is forced to false so that PerformClick toggles it to true. That
            // click also colours the button as pressed and queues a full reload. The button is
            // then hidden, so favourites-only cannot be switched off here.
            if (_typeFlag == "F")
                {
                _dp.ShowFavouritesOnly = false;
                _btnFavourites.PerformClick ();
                _btnFavourites.Visibility = ViewStates.Gone;
                }


            }

        protected override void OnStart ()
            {
            
            // An empty list means nothing has been loaded yet, so the load runs on a pool thread
            // with the dialog up, and RefreshMap dismisses it. Otherwise the existing list is
            // drawn at once through SetUpMap.
            if (_dp.LocationSearchResultList.Count == 0)
                {
                ThreadPool.QueueUserWorkItem (o => RefreshSearchResults (true));
                ShowLoadingDiag ();
                
                // The pin and map centre are placed right away, so the map shows the search origin
                // while the results are still loading.
                if (_dp.SearchType == LocationSearchType.Pin && _dp.PinLocation != null)
                    CreatePin (_dp.PinLocation);

                if (_dp.SearchType == LocationSearchType.MyLocation && _dp.CurrentLocation != null)
                    {//first location not always start in proper place
                    _mvSearchResults.Controller.SetCenter (AndroidHelpers.GetGeoPoint (_dp.CurrentLocation.Latitude, _dp.CurrentLocation.Longitude));
                    }
                }
            else
                SetUpMap ();

            // This runs on both paths, so the button colours and visibility follow the current
            // DataProvider flags every time the activity starts.
            SetButtonStates ();
            base.OnStart ();
            }

        protected override void OnRestart ()
            {
            // Another activity may have changed the search type while this one was stopped.
            // Overlays that no longer fit are dropped: the location overlay is kept only for
            // MyLocation search or ShowCurrentLocation, and the pin only for Pin search.
            if (_mvSearchResults != null && _mvSearchResults.Overlays != null)
                {
                if (_dp.SearchType != LocationSearchType.MyLocation && !_dp.ShowCurrentLocation)
                    {
                    if (_myLocationOverlay != null && _mvSearchResults.Overlays.Contains (_myLocationOverlay))
                        _mvSearchResults.Overlays.Remove (_myLocationOverlay);
                    _myLocationOverlay = null;
                    }
                if (_dp.SearchType != LocationSearchType.Pin)
                    {
                    if (_pio != null && _mvSearchResults.Overlays.Contains (_pio))
                        _mvSearchResults.Overlays.Remove (_pio);
                    _pio = null;
                    }
                }
            // Clearing the manager stops OnResume from restarting location updates once the search
            // is no longer MyLocation.
            if (_locationManger != null && _dp.SearchType != LocationSearchType.MyLocation)
                _locationManger = null;

            base.OnRestart ();
            }

        protected override void OnDestroy ()
            {
            // The map view and results overlay are disposed, and a dialog that is still showing is
            // dismissed before the activity goes away.
            if (_mvSearchResults != null)
                _mvSearchResults.Dispose ();

            if (_entriesOverlay != null)
                _entriesOverlay.Dispose ();

            if (_progressDiag != null && _progressDiag.IsShowing)
                _progressDiag.Dismiss ();

            GC.Collect ();
            base.OnDestroy ();
            }

        public override void OnBackPressed ()
            {
            // Back always goes to Home through GoToHome, not to the previous activity.
            GoToHome ();
            }

        protected override bool IsRouteDisplayed
            {
            get
                {
                // MapActivity requires this property, and this map never shows routes.
                return false;
                }
            }


        protected override void OnResume ()
            {
            base.OnResume ();
            // This restarts what OnPause turned off. The location overlay is enabled again and
            // updates resume if tracking is still on.
            if (_myLocationOverlay != null)
                _myLocationOverlay.EnableMyLocation ();

            if (_locationManger != null)
                StartLocationUpdates ();
            }

        protected override void OnPause ()
            {
            base.OnPause ();
            if (_myLocationOverlay != null)
                _myLocationOverlay.DisableMyLocation ();
            // OnStop also removes updates, so both pause and stop leave no listener registered.
            if (_locationManger != null)
                _locationManger.RemoveUpdates (this);
            }

        protected override void OnStop ()
            {
            base.OnStop ();
            if (_locationManger != null)
                _locationManger.RemoveUpdates (this);
            }

        protected void GoToHome ()
            {
            Intent home = new Intent (this, typeof (Home));
            // ClearTop finishes any activities above an existing Home in the back stack instead of
            // stacking a new Home on top.
            home.AddFlags (ActivityFlags.ClearTop);
            StartActivity (home);
            }

        protected void ShowLoadingDiag ()
            {
            // One dialog is created lazily and reused. Show is posted with RunOnUiThread, and
            // RefreshMap dismisses the dialog on the UI thread.
            if (_progressDiag == null)
                { 
                _progressDiag = new ProgressDialog (this);
                _progressDiag.Indeterminate = true;
                }
            
            _progressDiag.SetMessage ("Loading results...");
            RunOnUiThread (() => _progressDiag.Show ());
            }

        /// <summary>
        /// Rebuilds the result list and redraws it under the lock, so a second load can't change
        /// the list while the overlay reads it. Passing true also reloads the entries list, while
        /// false only recomputes results for a new position.
        /// </summary>
        protected void RefreshSearchResults (bool refreshEntriesList)
            {
            lock (_resultLocker)
                {
                // This runs on a pool thread when called from OnStart, the click handlers or the
                // location and pin events. RefreshMap takes _resultLocker again on this same
                // thread.
                _dp.PopulateSearchResults (refreshEntriesList);
                RefreshMap ();
                }
            }

        protected void RefreshMap ()
            {
            // The lock covers only the posting of the first UI block. The overlay swap below is
            // posted outside it, though a caller such as RefreshSearchResults may still hold the
            // lock.
            lock (_resultLocker)
                {
                RunOnUiThread (() =>
                    {
                  
                    // With no results, the extraText view is shown. Its text is replaced only when
                    // a HomeSlider matching _typeFlag has non-empty ExtraText, and otherwise keeps
                    // its current text.
                    if (_dp.LocationSearchResultList.Count == 0)
                        {
                        var hs = Repository.GetAll<HomeSlider>();
                        // FirstOrDefault yields null when no HomeSlider matches, which the check
                        // below handles.
                        var extraText = (from s in hs where s.Type == _typeFlag
                            select s.ExtraText).FirstOrDefault<string>();
                        if(extraText != string.Empty && extraText != null) 
                            FindViewById<TextView>(Resource.Id.extraText).Text = extraText;

                        FindViewById<TextView>(Resource.Id.extraText).Visibility = ViewStates.Visible;
                        }
                    else
                        FindViewById<TextView> (Resource.Id.extraText).Visibility = ViewStates.Gone;
                    
                    if (_progressDiag != null)
                        if (_progressDiag.IsShowing)
                            _progressDiag.Dismiss ();
                    });
                }
            // Any child views of the map are cleared on the UI thread before the new overlay is
            // posted.
            if (_mvSearchResults.ChildCount > 0)
                RunOnUiThread (() =>
                    {
                    _mvSearchResults.RemoveAllViews ();
                    });

            var drawable = (BitmapDrawable)Resources.GetDrawable (Resource.Drawable.pin_gold_small);
            // The drawable is passed by ref, so after this call the local may refer to a resized
            // 45 by 45 drawable.
            AndroidHelpers.ResizeBitmapDrawable (45, 45, ref drawable);

            // The overlay is built from a ToList copy, so later changes to
            // LocationSearchResultList do not reach this overlay's items.
            var entriesOverlay = new EntryItemizedOverlay (this, _dp.LocationSearchResultList.ToList (), drawable, _mvSearchResults);
            RunOnUiThread (() =>
                {
                try {
                // The old entries overlay comes off here, on the UI thread like every change of the
                // overlay list, so two refreshes in a row can't leave an old one behind.
                _mvSearchResults.Overlays.Remove (_entriesOverlay);
                _entriesOverlay = entriesOverlay;
                // Inserting at index 0 draws the results first, so the pin and location overlays
                // added later with Add draw above them.
                _mvSearchResults.Overlays.Insert (0, _entriesOverlay);
                
                // Zoom is fitted only after _entriesOverlay points at the new overlay, because
                // SetZoom and SetZoomWithCenter read its centre and spans.
                SetMapZoom ();
                    _mvSearchResults.Invalidate ();
                    }catch{}
                });

            }

        protected void SetUpMap ()
            {
            GeoPoint point;
            // The centre comes from the search type: current location, town, or pin. Anything else
            // falls back to the configured centre, including MyLocation without a known location.
            if (_dp.SearchType == LocationSearchType.MyLocation && _dp.CurrentLocation != null)
                point = AndroidHelpers.GetGeoPoint (_dp.CurrentLocation.Latitude, _dp.CurrentLocation.Longitude);
            else if (_dp.SearchType == LocationSearchType.Town)
                point = AndroidHelpers.GetGeoPoint (_dp.SearchTown.Latitude, _dp.SearchTown.Longitude);
            else if (_dp.SearchType == LocationSearchType.Pin && _dp.PinLocation != null)
                {
                point = _dp.PinLocation;
                CreatePin (_dp.PinLocation);
                }
            else
                point = AndroidHelpers.GetGeoPoint (_dp.CurrentConfiguration.CenterLatitude, _dp.CurrentConfiguration.CenterLongitude);

            _mvSearchResults.Controller.SetCenter (point);

            // Outside Pin search, a leftover pin is removed and PinLocation is reset by resetPin.
            if (_dp.SearchType != LocationSearchType.Pin && _pio != null)
                resetPin ();

            // RefreshMap posts the overlay swap and calls SetMapZoom again after it. So this
            // direct SetMapZoom runs against whichever _entriesOverlay is current at this moment.
            RefreshMap ();
            SetMapZoom ();

            }

        protected void SetMapZoom ()
            {

            // All and Area fit around the results' own centre. MyLocation starts tracking instead
            // of fitting. Pin and Town fit the results around that point. Any other type leaves
            // the zoom unchanged.
            switch (_dp.SearchType)
                {
                case LocationSearchType.All:
                    SetZoom ();
                    break;

                case LocationSearchType.Area:
                    SetZoom ();
                    break;
                case LocationSearchType.MyLocation:
                    SetMyLocation (true);
                    break;
                case LocationSearchType.Pin:
                    if (_dp.PinLocation != null)
                        SetZoomWithCenter (_dp.PinLocation);
                    break;
                case LocationSearchType.Town:
                    if (_dp.SearchTown != null)
                        SetZoomWithCenter (AndroidHelpers.GetGeoPoint (_dp.SearchTown.Latitude, _dp.SearchTown.Longitude));
                    break;
                }
            }

        protected void SetMapCenter (GeoPoint center)
            {
            _mvSearchResults.Controller.AnimateTo (center);
            }

        protected void SetZoom ()
            {

            // Nothing is refitted when the overlay or its centre is missing, or when either
            // coordinate is exactly zero.
            if (_entriesOverlay != null && _entriesOverlay.Center != null && _entriesOverlay.Center.LatitudeE6 != 0
                && _entriesOverlay.Center.LongitudeE6 != 0)
                SetZoomWithCenter (_entriesOverlay.Center);
            }

        protected void SetZoomWithCenter (GeoPoint center)
            {
            // The results' span is widened by twice the offset from the chosen centre, so results
            // on the far side still fit. For example, a results centre of 51500000 E6 with a span
            // of 200000 and a pin at 51600000 gives latDif 100000 and latSpan 400000, which covers
            // 51400000 to 51800000.
            int latDif = Math.Abs (center.LatitudeE6 - _entriesOverlay.Center.LatitudeE6);
            int lonDif = Math.Abs (center.LongitudeE6 - _entriesOverlay.Center.LongitudeE6);

            int latSpan = _entriesOverlay.LatSpanE6 + latDif * 2;
            int lonSpan = _entriesOverlay.LonSpanE6 + lonDif * 2;

            // When the user's location is shown outside MyLocation search, the spans grow so the
            // user's position can also be in view.
            if (_dp.ShowCurrentLocation && _dp.CurrentLocation != null && _dp.SearchType != LocationSearchType.MyLocation)
                {
                switch (_dp.SearchType)
                    {
                    case LocationSearchType.Area:
                    case LocationSearchType.All:
                        // For All and Area, the centre moves to the midpoint with the user. For
                        // example, a centre of 51500000, the user at 51300000 and latSpan 200000
                        // give tLatSpan 200000 + 100000 = 300000 and a new centre of 51400000.
                        int tLatSpan = Math.Abs (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1E6)) + latSpan / 2;
                        int tLonSpan = Math.Abs (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1E6)) + lonSpan / 2;

                        center = new GeoPoint(center.LatitudeE6 - (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1E6))/2,
                            center.LongitudeE6 - (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1E6))/2);
                            
                        latSpan = Math.Max (latSpan, tLatSpan);
                        lonSpan = Math.Max (lonSpan, tLonSpan);
                        break;

                    case LocationSearchType.Town:
                    case LocationSearchType.Pin:
                        // For Town and Pin, the centre stays put and the span becomes twice the
                        // distance to the user. A user 50000 E6 away gives 100000, which is used
                        // only if it exceeds the results' span.
                        tLatSpan = Math.Abs (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1E6)) * 2;
                        tLonSpan = Math.Abs (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1E6)) * 2;

                        latSpan = Math.Max (latSpan, tLatSpan);
                        lonSpan = Math.Max (lonSpan, tLonSpan);
                        break;

                    default:
                        break;
                    }
                }
            SetMapCenter (center);
            // Latitude is padded by 10% and longitude by 5%. For example, latSpan 400000 becomes
            // 440000 and lonSpan 400000 becomes 420000.
            _mvSearchResults.Controller.ZoomToSpan (latSpan + (int)(latSpan * 0.1f),
                                                    lonSpan + (int)(lonSpan * 0.05f));

            // A fit tighter than zoom level 13, such as for a single result, is pulled back out to
            // 13.
            if (_mvSearchResults.ZoomLevel > 13)
                _mvSearchResults.Controller.SetZoom (13);

            }

        /// <summary>
        /// With trackLocation false, the first fix becomes CurrentLocation and the zoom is refitted
        /// once. With true, continuous location updates start, and OnResume restarts them.
        /// </summary>
        protected void SetMyLocation (bool trackLocation)
            {
            // This acts only while no location overlay exists. Later calls, such as repeated
            // SetMapZoom calls in MyLocation search, do nothing.
            if (_myLocationOverlay == null)
                {
                _myLocationOverlay = new MyLocationOverlay (this, _mvSearchResults);
                _myLocationOverlay.EnableMyLocation ();
                if (!trackLocation)
                    _myLocationOverlay.RunOnFirstFix (() => RunOnUiThread (() =>
                        {
                        // The fix arrives asynchronously, so the overlay may already have been
                        // removed by btnHereClick and set to null. The checks skip the update in
                        // that case.
                        if (_mvSearchResults != null && _myLocationOverlay != null && _myLocationOverlay.MyLocation != null)
                            {
                            _dp.CurrentLocation = _myLocationOverlay.LastFix;
                            SetZoom ();
                            }
                        }));
                else if (trackLocation && _locationManger == null)
                    StartLocationUpdates ();
                // Add places the location overlay after the results overlay, so it is drawn above
                // the result pins.
                _mvSearchResults.Overlays.Add (_myLocationOverlay);
                }
            }

        protected void StartLocationUpdates ()
            {
            // The same manager is reused, and OnResume calls this method again to restart updates.
            if (_locationManger == null)
                _locationManger = (LocationManager)GetSystemService (Context.LocationService);

            //only works if app started outside a building
            _locationManger.RequestLocationUpdates (LocationManager.GpsProvider, 5000, 100, this);

            //good for when user inside buildings
            _locationManger.RequestLocationUpdates (LocationManager.NetworkProvider, 500, 100, this);
            }

        protected void SetButtonStates ()
            {
            // All three buttons are first tinted with the normal colour. Those whose flag is on
            // are then re-tinted with the pressed colour.
            ImageButton[] buttons = new ImageButton[] {
                FindViewById<ImageButton> (Resource.Id.btnMyLocation) ,
                FindViewById<ImageButton> (Resource.Id.btnPin) ,
                FindViewById<ImageButton> (Resource.Id.btnFavs)
            };

            foreach (ImageButton b in buttons)
                {
                LayerDrawable background = (LayerDrawable)b.Background;
                // The colour is stored without "#". For example, "1A2B3C" becomes "#1A2B3C". SrcIn
                // recolours layer 0 while keeping its alpha shape.
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                b.Dispose ();
                }

            if (_dp.ShowCurrentLocation)
                {
                LayerDrawable background = (LayerDrawable)FindViewById<ImageButton> (Resource.Id.btnMyLocation).Background;
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                background.Dispose ();
                }
            if (_dp.ShowFavouritesOnly)
                {
                LayerDrawable background = (LayerDrawable)FindViewById<ImageButton> (Resource.Id.btnFavs).Background;
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                background.Dispose ();
                }

            if (_vMapButtons == null)
                _vMapButtons = FindViewById<View> (Resource.Id.vMapButtons);

            // In Pin search the whole map-button panel is hidden, and in MyLocation search only
            // the my-location button is hidden.
            if (_dp.SearchType == LocationSearchType.Pin)
                _vMapButtons.Visibility = ViewStates.Invisible;
            else
                _vMapButtons.Visibility = ViewStates.Visible;

            if (_dp.SearchType == LocationSearchType.MyLocation)
                FindViewById<ImageButton> (Resource.Id.btnMyLocation).Visibility = ViewStates.Gone;
            else
                FindViewById<ImageButton> (Resource.Id.btnMyLocation).Visibility = ViewStates.Visible;

            LayerDrawable bgrnd = (LayerDrawable)FindViewById<ImageButton> (Resource.Id.btnMyLocation).Background;

            if (_dp.ShowCurrentLocation)
                bgrnd.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            else
                bgrnd.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            bgrnd.Dispose ();

            }

        protected void SetSwitchButtons ()
            {
            Button btnListingsView = FindViewById<Button> (Resource.Id.btnListingsView);
            // Search is started without finishing this activity, while the list-view button below
            // finishes it.
            btnListingsView.Click += (sender, e) =>
                {
                Intent search = new Intent (this, typeof (Search));
                StartActivity (search);
                };

            LayerDrawable background = (LayerDrawable)((Button)FindViewById (Resource.Id.btnMapView)).Background;
            // The map-view button shows the pressed colour and is disabled, because this activity
            // is the map view.
            background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            ((Button)FindViewById (Resource.Id.btnMapView)).Enabled = false;

            Button btnList = FindViewById<Button> (Resource.Id.btnListView);
            LayerDrawable background1 = (LayerDrawable)btnList.Background;
            background1.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            btnList.Enabled = true;
            btnList.Click += (sender, e) =>
                {
                // SearchMode is switched before ResultsList starts, because the mode lives in the
                // shared DataProvider.
                _dp.SearchMode = SearchResultsMode.Listing;
                Intent results = new Intent (this, typeof (ResultsList));
                StartActivity (results);
                Finish ();
                };

            _btnFavourites = FindViewById<ImageButton> (Resource.Id.btnFavs);
            _btnFavourites.Click += btnFavouritesClick;

            _btnMyLocation = FindViewById<ImageButton> (Resource.Id.btnMyLocation);
            _btnMyLocation.Click += btnHereClick;

            _btnPinLocation = FindViewById<ImageButton> (Resource.Id.btnPin);
            _btnPinLocation.Click += btnPinClick;

            Button btnHome = FindViewById<Button> (Resource.Id.btnHome);
            btnHome.Click += (sender, e) =>
                {
                GoToHome ();
                };
            }

        protected void setColors ()
            {
            RelativeLayout topBar = (RelativeLayout)FindViewById (Resource.Id.rlTopBar);
            LayerDrawable topBackground = (LayerDrawable)topBar.Background;
            topBackground.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
            topBar.Invalidate ();
            topBar.Dispose ();
            topBackground.Dispose ();

            Button[] buttons = {(Button)FindViewById (Resource.Id.btnHome),
                           (Button)FindViewById (Resource.Id.btnListingsView),
                           (Button)FindViewById (Resource.Id.btnMapView),
                           (Button)FindViewById (Resource.Id.btnListView)};

            foreach (Button b in buttons)
                {
                // When a background is not a LayerDrawable, the cast throws. The fallback then
                // tints the whole background with Multiply instead of SrcIn.
                try
                    {
                    LayerDrawable background = (LayerDrawable)b.Background;
                    background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                    }
                catch
                    {
                    b.Background.SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.Multiply);
                    }

                b.SetTextColor (Color.ParseColor ("#" + _dp.CurrentConfiguration.TopBarTextColour));
                b.Dispose ();
                }

            RelativeLayout bottomBar = (RelativeLayout)FindViewById (Resource.Id.rlBottomBar);
            LayerDrawable bottomBackground = (LayerDrawable)bottomBar.Background;
            bottomBackground.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
            bottomBar.Invalidate ();
            bottomBackground.Dispose ();
            bottomBar.Dispose ();

            // The logo is fetched through ImageManager only when a LogoUrl is configured.
            if (!string.IsNullOrEmpty (_dp.CurrentConfiguration.LogoUrl))
                {
                ImageView iv = FindViewById<ImageView> (Resource.Id.iv_Logo);
                iv.SetImageDrawable (ImageManager.Instance.GetImage (_dp.CurrentConfiguration.LogoUrl, null));
                iv.Dispose ();
                }
            }

        protected void btnFavouritesClick (object sender, EventArgs e)
            {
            // The flag lives in DataProvider, so it also applies to other activities that read it.
            _dp.ShowFavouritesOnly = !_dp.ShowFavouritesOnly;

            LayerDrawable background = (LayerDrawable)((ImageButton)sender).Background;
            if (_dp.ShowFavouritesOnly)
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            else
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            ((ImageButton)sender).Invalidate ();
            background.Dispose ();

            ShowLoadingDiag ();
            // True is passed because the favourites filter changes which entries are loaded, not
            // just their ordering by position.
            ThreadPool.QueueUserWorkItem (o => RefreshSearchResults (true));
            }

        protected void btnPinClick (object sender, EventArgs e)
            {
            LayerDrawable background = (LayerDrawable)((ImageButton)sender).Background;
            // Pressing the button with no pin drops one at the current map centre. Pressing it
            // again removes the pin. Neither action changes SearchType.
            if (_pio == null)
                {
                CreatePin (_mvSearchResults.MapCenter);
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                }
            else
                {
                resetPin ();
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                }

            ((ImageButton)sender).Invalidate ();
            background.Dispose ();
            }

        protected void btnHereClick (object sender, EventArgs e)
            {
            // Turning this on shows the location overlay without continuous updates, and the first
            // fix refits the zoom. Turning it off removes and disables the overlay.
            _dp.ShowCurrentLocation = !_dp.ShowCurrentLocation;

            LayerDrawable background = (LayerDrawable)((ImageButton)sender).Background;
            if (_dp.ShowCurrentLocation)
                {
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                SetMyLocation (false);
                }
            else
                {
                background.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                if (_myLocationOverlay != null)
                    {
                    _mvSearchResults.Overlays.Remove (_myLocationOverlay);
                    _myLocationOverlay.DisableMyLocation ();
                    _myLocationOverlay = null;
                    }
                }
            ((ImageButton)sender).Invalidate ();
            background.Dispose ();
            }


        public void OnLocationChanged (Location location)
            {
            // Fixes are used only in MyLocation search, and only the first fix or a move of 100 m
            // or more counts. For example, a fix 60 m from CurrentLocation is ignored.
            if (_dp.SearchType == LocationSearchType.MyLocation)
                {
                if (_dp.CurrentLocation == null || location.DistanceTo (_dp.CurrentLocation) >= 100)
                    {
                    // RemoveUpdates drops both providers for this listener, and only GPS is
                    // registered again. From here on, network fixes stop until
                    // StartLocationUpdates runs again.
                    _locationManger.RemoveUpdates (this);
                    _locationManger.RequestLocationUpdates (LocationManager.GpsProvider, 5000, 100, this);
                    _dp.CurrentLocation = location;
                    _mvSearchResults.Controller.SetCenter (AndroidHelpers.GetGeoPoint ((float)location.Latitude, (float)location.Longitude));

                    // False is passed so the results are recomputed for the new position without
                    // reloading the entries list.
                    ThreadPool.QueueUserWorkItem (o => RefreshSearchResults (false));
                    }
                }
            }
        public void OnProviderDisabled (string provider)
            {
            Toast.MakeText (this, "Location updates stopped", ToastLength.Short).Show ();
            }

        public void OnProviderEnabled (string provider)
            {
            Toast.MakeText (this, "Location updates started", ToastLength.Short).Show ();
            }

        public void OnStatusChanged (string provider, Availability status, Bundle extras)
            {

            }

        protected void resetPin ()
            {
            // The pin is removed only if it is still in the map's overlays, and only then is
            // PinLocation reset to the configured centre. If it is not in the overlays, _pio keeps
            // its value.
            if (_pio != null && _mvSearchResults != null)
                {
                if (_mvSearchResults.Overlays.Contains (_pio))
                    {
                    _mvSearchResults.Overlays.Remove (_pio);
                    _mvSearchResults.Invalidate ();
                    _pio = null;

                    _dp.PinLocation = AndroidHelpers.GetGeoPoint (_dp.CurrentConfiguration.CenterLatitude,
                                                                  _dp.CurrentConfiguration.CenterLongitude);
                    }
                }
            }

        protected void CreatePin (GeoPoint point)
            {
            // This does nothing while a pin exists, so the handler below is attached once for each
            // pin overlay.
            if (_pio == null)
                {
                _pio = new PinItemOverlay (this, Resources.GetDrawable (Resource.Drawable.pin_gold), _mvSearchResults, point);
                _mvSearchResults.Overlays.Add (_pio);
                _mvSearchResults.Invalidate ();
                // Raised when the pin is dropped in a new place. Results refresh on a pool thread,
                // and only in pin-search mode. Otherwise the new location is just stored.
                _pio.onPinPositionMoved += (sender, e) =>
                    {
                    Log.Debug ("PinOverlay", "Up 4");
                    // The new position is always stored, but only Pin search triggers a refresh
                    // with the loading dialog.
                    _dp.PinLocation = e.PinPostion;
                    Log.Debug ("PinOverlay", "Up 5");
                    if (_dp.SearchType == LocationSearchType.Pin)
                        {
                        ShowLoadingDiag ();
                        ThreadPool.QueueUserWorkItem (o => RefreshSearchResults (false));
                        }
                    Log.Debug ("PinOverlay", "Up 6");
                    };
                }
            }

        }
    }
