/*
 * Shows event search results as markers on a Google map and lets the user switch between
 * favourites-only, their current location and a draggable pin. OnCreate reads the type flag,
 * search date and day range from the intent, then tints the bars and wires the buttons. OnStart
 * either queues a background refresh behind a loading dialog or builds the map from results
 * already held. Each refresh reloads results in the shared data provider under _resultLocker,
 * filters event dates into LocationSearchResultList, builds a marker overlay and swaps it in on
 * the UI thread before fitting the zoom. Location fixes and pin drags queue further refreshes on
 * pool threads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.GoogleMaps;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace AroundMe
{
    [Activity (Label = "ResultsMapEvents", Theme="@android:style/Theme.NoTitleBar" )]			
    public class ResultsMapEvents : MapActivity, ILocationListener
    {
        /// <summary>
        /// Holds the search type, locations, results, display flags and colour configuration that
        /// every part of this activity reads and writes. It is set in OnCreate, so it is null
        /// before then.
        /// </summary>
        private DataProvider _dp;
        
        // Controls
        Button[] _switchButtons;
        MapView _mvSearchResults;
        MyLocationOverlay _myLocationOverlay;
        /// <summary>
        /// The results overlay currently on the map. RefreshMap replaces it on the UI thread.
        /// SetZoom and SetZoomWithCenter read its Center and spans, and SetZoomWithCenter
        /// dereferences it without a null check.
        /// </summary>
        EntryItemizedOverlay _entriesOverlay;
        /// <summary>
        /// The draggable pin overlay, or null when no pin is shown. btnPinClick and CreatePin use
        /// the null check to decide whether a pin exists.
        /// </summary>
        PinItemOverlay _pio;
        ImageButton _btnMyLocation;
        ImageButton _btnPinLocation;
        ImageButton _btnFavourites;
        Location _lastLocation;
        View _vMapButtons;

        // Location stuff
        LocationManager _locationManger;

        /// <summary>
        /// Taken by RefreshSearchResults, UpdateSearchResults and RefreshMap so that the result
        /// list is rebuilt by one thread at a time, whether that is the UI thread or a pool worker.
        /// </summary>
        System.Object _resultLocker = new System.Object();

        //event dates
        IList<EventDates> _datesList;
        String _searchDateString;
        DateTime _searchDate;
        /// <summary>
        /// The number of days after _searchDate that the filter accepts. It is -1 when the intent
        /// has no dayRange, which puts the window's end a day before its start, so no event date
        /// passes.
        /// </summary>
        int _dayRange;

        // Dialog
        ProgressDialog _progressDiag;
        ImageView _pin;

        /// <summary>
        /// Comes from the hsType extra. "F" starts the screen in favourites-only mode, and
        /// RefreshMap matches the value against HomeSlider.Type to pick the no-results text.
        /// </summary>
        string _typeFlag;

        protected override void OnCreate(Bundle bundle)
        {			
            base.OnCreate(bundle);

            // On KitKat and later the screen is held in portrait and follows the sensor between
            // upright and upside-down.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
                RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait;
            }

            // The layout must be set before any FindViewById call, and setColors and
            // SetSwitchButtons both depend on those calls.
            SetContentView (Resource.Layout.ResultsMapEvents);

            // This has to come before setColors, because every colour is read from
            // _dp.CurrentConfiguration.
            _dp = DataProvider.GetInstance();
            
            // Setup controls
            setColors();
            SetSwitchButtons();
            _mvSearchResults = FindViewById<MapView>(Resource.Id.srLocationMap);
            _mvSearchResults.Clickable = true;
            // This is the starting zoom until SetMapZoom fits the loaded results.
            _mvSearchResults.Controller.SetZoom(10);
            

            // A missing extra becomes an empty string, so later comparisons never see null.
            _typeFlag = Intent.GetStringExtra("hsType") ?? "";
            
            // setup events
            _searchDateString = Intent.GetStringExtra("searchDate") ?? "";
            _dayRange = Intent.GetIntExtra("dayRange", -1);
            // The caller must supply a parseable searchDate. With the empty fallback,
            // DateTime.Parse throws a FormatException.
            _searchDate = DateTime.Parse(_searchDateString);

            // The flag is cleared first so that the simulated click toggles it to true and tints
            // the button as pressed. This must run after SetSwitchButtons has wired
            // _btnFavourites, and after the search date and range are set, which the refresh it
            // queues filters by.
            if (_typeFlag == "F"){
                _dp.ShowFavouritesOnly = false;
                _btnFavourites.PerformClick();
            }
        }
               

        /// <summary>
        /// An empty result list means nothing is loaded yet, or the last filter matched nothing. In
        /// that case a full reload is queued on a pool thread. Otherwise the map is built at once
        /// from the results already held.
        /// </summary>
        protected override void OnStart()
        {
            if (_dp.LocationSearchResultList.Count == 0)
            {
            // Start worker to refresh the search results				
                ThreadPool.QueueUserWorkItem(state => RefreshSearchResults(true));

                // Show loading.. dialog
                ShowLoadingDiag();
                // The pin and the map centre are set straight away, so the map shows the chosen
                // place while the worker loads the markers.
                if (_dp.SearchType == LocationSearchType.Pin && _dp.PinLocation != null){
                    CreatePin(_dp.PinLocation);
                }

                if (_dp.SearchType == LocationSearchType.MyLocation && _dp.CurrentLocation != null){  
                    _mvSearchResults.Controller.SetCenter(AndroidHelpers.GetGeoPoint(_dp.CurrentLocation.Latitude, _dp.CurrentLocation.Longitude));                
                }
            }
            else
            {				
                // SetUpMap runs on the UI thread, so the overlay swap posted by RefreshMap runs
                // immediately.
                SetUpMap();				
            }

            // This runs on every start, so the tints and visibility of the buttons follow the
            // current search type and flags.
            SetButtonStates();
            base.OnStart ();
        } 
		
        /// <summary>
        /// Before the activity returns to the front, this drops overlays that no longer fit the
        /// search type, which may have changed in another screen. The location overlay is kept only
        /// in MyLocation mode or when ShowCurrentLocation is on. The pin overlay is kept only in
        /// Pin mode.
        /// </summary>
        protected override void OnRestart ()
        {
            if (_mvSearchResults != null && _mvSearchResults.Overlays!= null) {
                if (_dp.SearchType != LocationSearchType.MyLocation && !_dp.ShowCurrentLocation) {                    
                    if (_myLocationOverlay != null && _mvSearchResults.Overlays.Contains (_myLocationOverlay)) {
                        _mvSearchResults.Overlays.Remove (_myLocationOverlay);    
                    }
                    _myLocationOverlay = null;
                }
                if (_dp.SearchType != LocationSearchType.Pin) {                    
                    if (_pio != null && _mvSearchResults.Overlays.Contains (_pio)) {
                        _mvSearchResults.Overlays.Remove (_pio); 
                    }
                    _pio = null;
                }
            }
            // Clearing the manager stops OnResume from restarting location updates outside
            // MyLocation mode.
            if (_locationManger != null && _dp.SearchType != LocationSearchType.MyLocation) {
                _locationManger = null;
            }

            base.OnRestart ();
        }
		
        protected override void OnDestroy ()
        {		
            // Destroy the controls
            if (_mvSearchResults != null)
                _mvSearchResults.Dispose ();

            if (_entriesOverlay != null)
                _entriesOverlay.Dispose ();

            // A dialog that is still showing is dismissed so it is not left attached to the
            // destroyed activity's window.
            if (_progressDiag != null && _progressDiag.IsShowing)
                _progressDiag.Dismiss ();

             // collect
            System.GC.Collect();
            base.OnDestroy ();
        }

        /// <summary>
        /// Back returns to Home through GoToHome, which clears the activities above it, instead of
        /// going to the previous screen.
        /// </summary>
        public override void OnBackPressed()
        {
            GoToHome ();
        }
		
        /// <summary>
        /// MapActivity requires this property. Returning false reports that no route is drawn.
        /// </summary>
        protected override bool IsRouteDisplayed {
            get {
                return false;
            }
        }
		
        /// <summary>
        /// This turns back on the listeners that OnPause switched off, then rebuilds the filtered
        /// list on the UI thread. If a background refresh holds _resultLocker, UpdateSearchResults
        /// waits for it.
        /// </summary>
        protected override void OnResume ()
        {					
            base.OnResume ();
            // Enable current location updates if active
            if (_myLocationOverlay != null)
                _myLocationOverlay.EnableMyLocation ();

            // Enable location updates if active
            if (_locationManger != null)
                StartLocationUpdates ();

            UpdateSearchResults();
        }

        /// <summary>
        /// Reloads results in _dp and rebuilds its event date list. It then keeps only dates whose
        /// start lies between _searchDate and _searchDate plus _dayRange days, with both ends
        /// included. When favourites-only is on, it also drops entries that are not favourites. For
        /// example, with a search day D at midnight and _dayRange 7, starts from D 00:00 through
        /// D+7 00:00 are kept.
        /// </summary>
        private void UpdateSearchResults(){

            // Workers rebuild the results under the same lock, so a resume can't overlap a
            // background refresh.
            lock (_resultLocker) {

                _dp.PopulateSearchResults (true);

                _dp.PopulateEventDatesArrayBySearch();
                _datesList = _dp.EventDateList
                    .Where(ed => ed.EventStart >= _searchDate && ed.EventStart <= _searchDate.AddDays(_dayRange) && (!_dp.ShowFavouritesOnly || ed.Event.Entry.Favourite)).ToList();

            
                List<Entry> list = new List<Entry>();
                // One entry is added for each kept date, so an event with three dates in the
                // window appears three times in the list.
                foreach (EventDates ed in _datesList){
                    list.Add(ed.Event.Entry);
                }

                // The list is assigned inside the lock, so any reader holding the lock sees either
                // the old list or the complete new one.
                _dp.LocationSearchResultList = list;
            }


        }
        /// <summary>
        /// This mirrors OnResume. The overlay and the manager are kept, but they stop receiving
        /// fixes while the activity is not in front.
        /// </summary>
        protected override void OnPause ()
        {
            base.OnPause ();
            if (_myLocationOverlay != null)
                _myLocationOverlay.DisableMyLocation ();
			
            if (_locationManger != null)
                _locationManger.RemoveUpdates (this);
        }
		
        protected override void OnStop ()
        {			
            base.OnStop ();
			
            if (_locationManger != null)
                _locationManger.RemoveUpdates (this);
        }
		
        protected void GoToHome() {
            Intent homeIntent = new Intent(this, typeof(Home));
            // ClearTop brings back an existing Home instance and finishes every activity above it
            // in the stack.
            homeIntent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(homeIntent);
        }
        
        /// <summary>
        /// The dialog is created on first use and reused after that. Show is posted to the UI
        /// thread, and RefreshMap dismisses the dialog once it posts the new results.
        /// </summary>
        protected void ShowLoadingDiag ()
        {
            if (_progressDiag == null) {
                _progressDiag = new ProgressDialog (this);
                _progressDiag.Indeterminate = true;
            }
            _progressDiag.SetMessage ("Loading results...");
            RunOnUiThread (() => _progressDiag.Show ());
        }
		
        /// <summary>
        /// This runs on a thread-pool worker. refreshEntriesList is true after startup and after a
        /// favourites toggle, and false after a location change or a pin move. RefreshMap then
        /// repopulates again through UpdateSearchResults, always with true.
        /// </summary>
        protected void RefreshSearchResults (bool refreshEntriesList)
        {            
            lock (_resultLocker) {
                _dp.PopulateSearchResults (refreshEntriesList);
            }

            // Refresh the map
            RefreshMap ();
        }
		
        /// <summary>
        /// Called from pool workers through RefreshSearchResults, and from SetUpMap on the UI
        /// thread. All view changes are posted with RunOnUiThread, but the marker overlay object is
        /// built on the calling thread.
        /// </summary>
        protected void RefreshMap ()
        {
            // Update the search results
            UpdateSearchResults ();

            // On a worker thread the lock covers only the queuing of the lambda, which runs later
            // on the UI thread. On the UI thread, RunOnUiThread runs the lambda at once, inside
            // the lock.
            lock (_resultLocker) {
                RunOnUiThread (() => {
					
                    // Change the no results text
                    if (_dp.LocationSearchResultList.Count == 0)
                    {
                        // When there are no results, the label shows the ExtraText of the first
                        // HomeSlider whose Type matches _typeFlag.
                        IList<HomeSlider> slides = Repository.GetAll<HomeSlider>();

                        string lblText = slides.Where(h => h.Type == _typeFlag)
                            .Select (s => s.ExtraText).FirstOrDefault();
                        // FirstOrDefault gives null when no slide matches the type. The label then
                        // keeps its default text.
                        if (!String.IsNullOrEmpty(lblText)){

                            FindViewById<TextView>(Resource.Id.tvNoResults).Text = lblText;
                        }

                        FindViewById<TextView>(Resource.Id.tvNoResults).Visibility = ViewStates.Visible;
                    }
                    else{
                        FindViewById<TextView>(Resource.Id.tvNoResults).Visibility = ViewStates.Gone;
                    }

                    if (_progressDiag != null && _progressDiag.IsShowing)
                        _progressDiag.Dismiss ();
                });
            }

            // This clears child views only. Overlays are handled separately below.
            if (_mvSearchResults.ChildCount > 0) {
                RunOnUiThread (() => _mvSearchResults.RemoveAllViews ());
            }

            // The marker image is scaled to 45 by 45 pixels. It is passed by ref so the helper can
            // hand back a new drawable.
            BitmapDrawable pin = (BitmapDrawable)Resources.GetDrawable (Resource.Drawable.pin_unvisited);
            AndroidHelpers.ResizeBitmapDrawable (45, 45, ref pin);
				
            // Add the overlays to the map
			var entriesOverlay = new EntryItemizedOverlay (this, _dp.LocationSearchResultList.ToList (), pin, _mvSearchResults);
            // ToList gives the overlay its own copy, so a later rebuild of
            // LocationSearchResultList does not change the markers already on the map.
            RunOnUiThread (() => {
                try {
                    // The old entries overlay is removed here, on the UI thread like every change
                    // of the overlay list, so markers aren't stacked.
                    _mvSearchResults.Overlays.Remove (_entriesOverlay);
                    _entriesOverlay = entriesOverlay;
                    // Inserting at index 0 draws the results first, beneath the pin and location
                    // overlays, which are added at the end of the list.
                    _mvSearchResults.Overlays.Insert (0, _entriesOverlay);
                    // The zoom runs after the swap, because SetZoom and SetZoomWithCenter read the
                    // centre and spans of the new _entriesOverlay.
                    SetMapZoom ();
                    _mvSearchResults.Invalidate ();
                } catch {
                }
            });
        }
		
        /// <summary>
        /// Chooses the map centre in this order: the current location in MyLocation mode, the
        /// search town, the pin (which also places it), and otherwise the configured default
        /// centre. It then rebuilds the overlay and fits the zoom.
        /// </summary>
        protected void SetUpMap ()
        {			
            GeoPoint center;
            if (_dp.SearchType == LocationSearchType.MyLocation && _dp.CurrentLocation != null)
            {
                center = AndroidHelpers.GetGeoPoint(_dp.CurrentLocation.Latitude, _dp.CurrentLocation.Longitude);
            }
            else if (_dp.SearchType == LocationSearchType.Town)
            {
                center = AndroidHelpers.GetGeoPoint(_dp.SearchTown.Latitude, _dp.SearchTown.Longitude);
            }
            else if (_dp.SearchType == LocationSearchType.Pin && _dp.PinLocation != null)
            {
                center = _dp.PinLocation;
                CreatePin(_dp.PinLocation);
            }
            else			
                center = AndroidHelpers.GetGeoPoint(_dp.CurrentConfiguration.CenterLatitude, _dp.CurrentConfiguration.CenterLongitude);
					
            _mvSearchResults.Controller.SetCenter(center);

            // Leaving Pin mode with a pin still on the map removes the pin and resets PinLocation
            // to the configured centre.
            if (_dp.SearchType != LocationSearchType.Pin && _pio != null)
                resetPin ();
			
            RefreshMap ();
            // On the UI thread, RefreshMap has already swapped in the new overlay, so this zoom
            // uses the current markers.
            SetMapZoom ();
        }
		
		
        protected void SetMapZoom ()
        {
            // All and Area fit the view to the results alone. MyLocation adds the tracking
            // location overlay instead of zooming. Pin and Town fit the results around that point.
            // Any other type leaves the view unchanged.
            switch (_dp.SearchType) {
            case LocationSearchType.All:
                // Set the overlay to same as lat and long as the center point			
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
		
        /// <summary>
        /// A centre with a latitude or longitude of exactly 0 is treated as missing, and the zoom
        /// is left unchanged.
        /// </summary>
        protected void SetZoom ()
        {
            // Set the overlay to same as lat and long as the center point
            if (_entriesOverlay != null && _entriesOverlay.Center != null && _entriesOverlay.Center.LatitudeE6 != 0 && _entriesOverlay.Center.LongitudeE6 != 0)
                // Set the zoom level
                SetZoomWithCenter (_entriesOverlay.Center);
        }
		
        /// <summary>
        /// Widens the results' span, in microdegrees, by twice the distance between the given
        /// centre and the results' centre, so the markers stay in view around the chosen point. For
        /// example, with a results centre at latitude 51,500,000 and a span of 200,000, and a pin
        /// at 51,600,000: latOffset is 100,000 and latSpanE6 is 400,000. That covers 51,400,000 to
        /// 51,800,000 around the pin.
        /// </summary>
        protected void SetZoomWithCenter (GeoPoint center)
        {			
            int latOffset = Math.Abs (center.LatitudeE6 - _entriesOverlay.Center.LatitudeE6);
            int lonOffset = Math.Abs (center.LongitudeE6 - _entriesOverlay.Center.LongitudeE6);
            int latSpanE6 = _entriesOverlay.LatSpanE6 + latOffset * 2;
            int lonSpanE6 = _entriesOverlay.LonSpanE6 + lonOffset * 2;
			
            // Check if current location is on
            if (_dp.ShowCurrentLocation && _dp.CurrentLocation != null && _dp.SearchType != LocationSearchType.MyLocation) {
                switch (_dp.SearchType) {
                case LocationSearchType.Area:
                case LocationSearchType.All:
                    // For Area and All, the centre moves to the midpoint between the results and
                    // the current location. For example, with a centre at 51,500,000, a location
                    // at 51,300,000 and a span of 200,000, yOffset is 300,000, the new centre is
                    // 51,400,000 and latSpanE6 becomes 300,000. The casts drop digits beyond
                    // microdegrees.
                    int yOffset = Math.Abs (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1000000)) + latSpanE6 / 2;
                    int xOffset = Math.Abs (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1000000)) + lonSpanE6 / 2;

                    center = new GeoPoint (center.LatitudeE6 - (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1000000)) / 2, 
							center.LongitudeE6 - (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1000000)) / 2);
					
                    latSpanE6 = Math.Max (latSpanE6, yOffset);
                    lonSpanE6 = Math.Max (lonSpanE6, xOffset);
                    break;
                case LocationSearchType.Town:
                case LocationSearchType.Pin:
                    // For Town and Pin the centre stays fixed, so the span must be at least twice
                    // the distance to the current location. A gap of 150,000 gives a span of
                    // 300,000.
                    yOffset = Math.Abs (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1000000)) * 2;
                    xOffset = Math.Abs (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1000000)) * 2;
					
                    latSpanE6 = Math.Max (latSpanE6, yOffset);
                    lonSpanE6 = Math.Max (lonSpanE6, xOffset);
                    break;
                }
            }
			
            SetMapCenter (center);
            // Adds 10% padding to the latitude span and 5% to the longitude span. For example, a
            // span of 300,000 becomes 330,000.
            _mvSearchResults.Controller.ZoomToSpan (latSpanE6 + (int)(latSpanE6 * 0.1f), lonSpanE6 + (int)(lonSpanE6 * 0.05f));
			
            // Capping the zoom at 13 keeps a very small span, such as a single result, from
            // zooming in to the map's closest level.
            if (_mvSearchResults.ZoomLevel > 13)
                _mvSearchResults.Controller.SetZoom (13);
        }
		
        /// <summary>
        /// The location overlay is built only once; later calls do nothing until it is removed and
        /// nulled. With trackLocation false, the first fix is stored in CurrentLocation and the
        /// zoom is fitted again. With true, only the LocationManager is fetched, and updates begin
        /// in OnResume, which starts them whenever _locationManger is set.
        /// </summary>
        protected void SetMyLocation (bool trackLocation)
        {
            if (_myLocationOverlay == null) {
                _myLocationOverlay = new MyLocationOverlay (this, _mvSearchResults);
				
                // Set first fix to center on the current location
                _myLocationOverlay.EnableMyLocation ();
                if (!trackLocation)
                    _myLocationOverlay.RunOnFirstFix (() => RunOnUiThread (() => {
                        if (_mvSearchResults != null && _myLocationOverlay != null && _myLocationOverlay.MyLocation != null) {
                            // LastFix is stored as the current location, and SetZoom then re-fits
                            // the view to the results.
                            _dp.CurrentLocation = _myLocationOverlay.LastFix;

                            SetZoom ();
                        }
                    }));
                else if (trackLocation && _locationManger == null) {
                    _locationManger = (LocationManager)GetSystemService (Context.LocationService);
                }
                // Added at the end of the overlay list, so it draws above the results overlay at
                // index 0.
                _mvSearchResults.Overlays.Add (_myLocationOverlay);
            }
        }
		
        protected void StartLocationUpdates ()
        {
            if (_locationManger == null)
                _locationManger = (LocationManager)GetSystemService (Context.LocationService);
			
            // Request location updates from the GPS every five seconds
            _locationManger.RequestLocationUpdates (LocationManager.GpsProvider, 5000, 100, this);				
            // The network provider uses a 500 ms minimum interval and the same 100 m minimum
            // distance. Fixes from both providers reach OnLocationChanged.
            _locationManger.RequestLocationUpdates (LocationManager.NetworkProvider, 500, 100, this);
        }		
		
        protected void SetButtonStates ()
        {
            // First every button is tinted with the normal colour, then the active ones are
            // re-tinted with the pressed colour. Dispose releases only the managed wrapper, and a
            // later FindViewById returns a new wrapper for the same view.
            ImageButton[] buttons = { FindViewById<ImageButton> (Resource.Id.btnCurrentLocation), FindViewById<ImageButton> (Resource.Id.btnSetPinLocation), FindViewById<ImageButton> (Resource.Id.btnShowFavourites) };
			
            foreach (ImageButton btn in buttons) {
                LayerDrawable bgButton = (LayerDrawable)btn.Background;
                bgButton.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                btn.Dispose ();
            }

            if (_dp.ShowCurrentLocation) {
                LayerDrawable bgButton = (LayerDrawable)FindViewById<ImageButton> (Resource.Id.btnCurrentLocation).Background;
                bgButton.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                bgButton.Dispose ();
            }

            if (_dp.ShowFavouritesOnly) {
                LayerDrawable bgButton = (LayerDrawable)FindViewById<ImageButton> (Resource.Id.btnShowFavourites).Background;
                bgButton.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                bgButton.Dispose ();
            }
			
			if (_vMapButtons == null)
                _vMapButtons = FindViewById<View> (Resource.Id.vMapButtons);
			
            // In Pin mode the map buttons are hidden but still take up their space, because
            // Invisible is used rather than Gone.
            if (_dp.SearchType == LocationSearchType.Pin)
                _vMapButtons.Visibility = ViewStates.Invisible;
            else
                _vMapButtons.Visibility = ViewStates.Visible;

            // In MyLocation mode the current-location button is removed from the layout, because
            // that location is already the search centre.
            if (_dp.SearchType == LocationSearchType.MyLocation)
                FindViewById<ImageButton> (Resource.Id.btnCurrentLocation).Visibility = ViewStates.Gone;
            else
                FindViewById<ImageButton> (Resource.Id.btnCurrentLocation).Visibility = ViewStates.Visible;

            // The location button is tinted once more, to pressed or normal depending on
            // ShowCurrentLocation.
            LayerDrawable bg = (LayerDrawable)FindViewById<ImageButton> (Resource.Id.btnCurrentLocation).Background;
            if (_dp.ShowCurrentLocation)
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            else
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            bg.Dispose ();
        }
		
        /// <summary>
        /// Wires the top-bar and map buttons. This must run before the favourites button is clicked
        /// programmatically in OnCreate, because that click needs _btnFavourites and its handler.
        /// </summary>
        protected void SetSwitchButtons ()
        {
            // Wire up events for the buttons
            Button btnList = FindViewById<Button> (Resource.Id.btnList);
            btnList.Click += delegate {
                //Next page
                Intent i = new Intent(this, typeof(SearchEvents));
                StartActivity(i);
            };
			
            Button btnMap = (Button)FindViewById (Resource.Id.btnMap);
            LayerDrawable bgMap = (LayerDrawable)btnMap.Background;
            // The map button marks the current screen, so it is shown pressed and disabled.
            bgMap.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            btnMap.Enabled = false;
			
            Button btnMaximize = (Button)FindViewById (Resource.Id.btnMaximize);
            LayerDrawable bd = (LayerDrawable)btnMaximize.Background;
            bd.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            btnMaximize.Enabled = true;
            // Finishing this activity returns to whatever screen lies beneath it in the stack.
            btnMaximize.Click += delegate(object sender, System.EventArgs e) {
                Finish();
            };
			
            _btnFavourites = FindViewById<ImageButton> (Resource.Id.btnShowFavourites);
            _btnFavourites.Click += new EventHandler (btnFavouritesClick);
			
            _btnMyLocation = FindViewById<ImageButton> (Resource.Id.btnCurrentLocation);
            _btnMyLocation.Click += new EventHandler (btnHereClick);
			
            _btnPinLocation = FindViewById<ImageButton> (Resource.Id.btnSetPinLocation);
            _btnPinLocation.Click += new EventHandler (btnPinClick);
			
            Button btnHome = FindViewById<Button> (Resource.Id.btnHome);
            btnHome.Click += (sender, e) => { GoToHome(); };
        }
		
        /// <summary>
        /// The configuration stores colours without the leading "#", so it is added before
        /// Color.ParseColor. A value that cannot be parsed makes ParseColor throw.
        /// </summary>
        protected  void setColors ()
        {
            // Set colour of the top and bottom bars
            RelativeLayout rlTopBar = (RelativeLayout)FindViewById (Resource.Id.top_bar);
            LayerDrawable topbar = (LayerDrawable)rlTopBar.Background;
            topbar.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
            rlTopBar.Invalidate ();
            rlTopBar.Dispose ();
            topbar.Dispose ();
			
            // Set colour of the buttons
            Button[] buttons = { (Button)FindViewById (Resource.Id.btnHome),  (Button)FindViewById (Resource.Id.btnList), (Button)FindViewById (Resource.Id.btnMap), (Button)FindViewById (Resource.Id.btnMaximize) };
            foreach (Button b in buttons) {
                // If a background is not a LayerDrawable, the cast throws, and the whole
                // background is tinted with Multiply instead of tinting the first layer with
                // SrcIn.
                try {
                    LayerDrawable bg = (LayerDrawable)b.Background;
                    bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                } catch {
                    b.Background.SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.Multiply);
                }
                b.SetTextColor (Color.ParseColor ("#" + _dp.CurrentConfiguration.TopBarTextColour));
                b.Dispose ();
            }
			
            RelativeLayout rlBottomBar = (RelativeLayout)FindViewById (Resource.Id.bottom_bar_layout);
            LayerDrawable bottombar = (LayerDrawable)rlBottomBar.Background;
            bottombar.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
            rlBottomBar.Invalidate ();
            bottombar.Dispose ();
            rlBottomBar.Dispose ();
			
            // The logo is replaced only when a logo URL is configured. Otherwise the layout's
            // default image stays.
            if (!String.IsNullOrEmpty (_dp.CurrentConfiguration.LogoUrl)) {
                ImageView img = FindViewById<ImageView> (Resource.Id.imgLogo);
                img.SetImageDrawable (ImageManager.Instance.GetImage (_dp.CurrentConfiguration.LogoUrl, null));
                img.Dispose ();
            }
        }
		
        #region Button Functionality
		
        /// <summary>
        /// Flips the favourites-only filter and tints the button to match. It then shows the
        /// loading dialog and queues a full reload, which UpdateSearchResults filters by the new
        /// flag.
        /// </summary>
        protected void btnFavouritesClick (object sender, System.EventArgs e)
        {
            // Toggle variable
            _dp.ShowFavouritesOnly = !_dp.ShowFavouritesOnly;

            // Change the color of the button
            LayerDrawable bg = (LayerDrawable)((ImageButton)sender).Background;
            if (_dp.ShowFavouritesOnly)
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            else
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            ((ImageButton)sender).Invalidate ();
            bg.Dispose ();
			
            // Refresh results
            ShowLoadingDiag ();
            ThreadPool.QueueUserWorkItem (state => RefreshSearchResults (true));
        }
		
        /// <summary>
        /// Toggles the pin. With none shown, it drops one at the current map centre. Otherwise
        /// resetPin removes it and moves PinLocation back to the configured centre.
        /// </summary>
        protected void btnPinClick (object sender, System.EventArgs e)
        {
            LayerDrawable bg = (LayerDrawable)((ImageButton)sender).Background;
            if (_pio == null) {
                CreatePin (_mvSearchResults.MapCenter);
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            } else {
                resetPin ();
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            }
            ((ImageButton)sender).Invalidate ();
            bg.Dispose ();
        }
		
        /// <summary>
        /// Turning the location on builds the overlay through SetMyLocation(false), so its first
        /// fix stores CurrentLocation and re-fits the zoom. Turning it off removes the overlay,
        /// stops its fixes and nulls it, so the next SetMyLocation builds a new one.
        /// </summary>
        protected void btnHereClick (object sender, System.EventArgs e)
        {
            _dp.ShowCurrentLocation = !_dp.ShowCurrentLocation;
			
            // Change the color
            LayerDrawable bg = (LayerDrawable)((ImageButton)sender).Background;
            if (_dp.ShowCurrentLocation) {
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                SetMyLocation (false);
            } else {
                bg.GetDrawable (0).SetColorFilter (Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                if (_myLocationOverlay != null) {
                    _mvSearchResults.Overlays.Remove (_myLocationOverlay);
                    _myLocationOverlay.DisableMyLocation ();
                    _myLocationOverlay = null;
                }
            }
			
            ((ImageButton)sender).Invalidate ();
            bg.Dispose ();
        }
		
        #endregion
		
        #region Location Callbacks
		
        /// <summary>
        /// Acts only in MyLocation mode, on the first fix or after a move of at least 100 m. A 60 m
        /// move is ignored, while a 120 m move recentres the map and queues a refresh without the
        /// full reload. After an accepted fix, updates are re-registered for GPS only, so network
        /// fixes stop.
        /// </summary>
        public void OnLocationChanged (global::Android.Locations.Location location)
        {
			
            if (_dp.SearchType == LocationSearchType.MyLocation)
            {
                if (_dp.CurrentLocation == null || location.DistanceTo (_dp.CurrentLocation) >= 100)
                {
                    _locationManger.RemoveUpdates (this);
                    _locationManger.RequestLocationUpdates (LocationManager.GpsProvider, 5000, 100, this);
                    _dp.CurrentLocation = location;
                    _mvSearchResults.Controller.SetCenter(AndroidHelpers.GetGeoPoint((float)location.Latitude, (float)location.Longitude));

                    ThreadPool.QueueUserWorkItem(state => RefreshSearchResults(false));
                }
            }
        }
		
        /// <summary>
        /// These two callbacks only report the change with a toast. Location updates are not
        /// re-requested or removed here.
        /// </summary>
        public void OnProviderDisabled (string provider)
        {
            Toast.MakeText (this, "Location updates stopped", ToastLength.Short).Show ();
        }
		
        public void OnProviderEnabled (string provider)
        {
            Toast.MakeText (this, "Location updates started", ToastLength.Short).Show ();
        }
		
        public void OnStatusChanged (string provider, global::Android.Locations.Availability status, Bundle extras)
        {
        }
		
        #endregion
		
        /// <summary>
        /// Acts only when the pin overlay is actually on the map. Otherwise _pio and PinLocation
        /// are left unchanged.
        /// </summary>
        protected void resetPin ()
        {
            if (_pio != null && _mvSearchResults != null && _mvSearchResults.Overlays.Contains (_pio)) {
                _mvSearchResults.Overlays.Remove (_pio);
                _mvSearchResults.Invalidate ();
                _pio = null;
                _dp.PinLocation = AndroidHelpers.GetGeoPoint (_dp.CurrentConfiguration.CenterLatitude, _dp.CurrentConfiguration.CenterLongitude);
            }
        }
        /// <summary>
        /// Does nothing while a pin exists, so the move handler below is attached once for each pin
        /// overlay.
        /// </summary>
        protected void CreatePin (GeoPoint point)
        {
            if (_pio == null) {
                _pio = new PinItemOverlay (this, Resources.GetDrawable (Resource.Drawable.red_pin), _mvSearchResults, point);

                _mvSearchResults.Overlays.Add (_pio);
                _mvSearchResults.Invalidate ();
                // Dragging the pin saves its position. The map refetches only when the search is
                // by pin, and that fetch runs on a pool thread.
                _pio.onPinPositionMoved += (sender, e) => {
                    Android.Util.Log.Debug ("PinOverlay", "Up 4");
                    // The dragged position is stored before any refresh, so RefreshSearchResults
                    // and SetMapZoom use the new pin location.
                    _dp.PinLocation = e.PinPostion;
                    Android.Util.Log.Debug ("PinOverlay", "Up 5");

                    if (_dp.SearchType == LocationSearchType.Pin){
                        ShowLoadingDiag();
                        ThreadPool.QueueUserWorkItem(state => RefreshSearchResults (false));
                    }
                    Android.Util.Log.Debug ("PinOverlay", "Up 6");
                };
            }
        }
    }
}
