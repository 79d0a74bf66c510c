/*
 * Shows search results from the object returned by DataProvider.GetInstance either as a list or on
 * a Google map, and a ViewSwitcher flips between the two. OnCreate builds the screen; when the
 * provider holds no results it queues RefreshSearchResults on the thread pool behind a loading
 * dialog, otherwise SetUpMap draws the cached results at once. RefreshSearchResults repopulates
 * the provider under _resultLocker, then RefreshMap swaps the map overlay and the list adapter is
 * notified, with every view change posted to the UI thread. The map zoom depends on the search
 * type, and a MyLocation search registers this activity for GPS and network fixes, where each fix
 * that moves 100 m or more starts another refresh. A draggable pin overlay writes its position
 * back to the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.GoogleMaps;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Util;
using Color = Android.Graphics.Color;

namespace AroundMe
{
    /// <summary>
    /// The class implements ILocationListener so that the same instance can be passed to
    /// RequestLocationUpdates and RemoveUpdates.
    /// </summary>
    [Activity(Label = "Search Results", Theme = "@android:style/Theme.NoTitleBar")]
    public class SearchResults : MapActivity, ILocationListener
    {
        /// <summary>
        /// Search mode, search type, locations, results and configuration colours are all read from
        /// and written to this provider, so other code holding the same instance sees the changes.
        /// </summary>
        DataProvider _dp;
        /// <summary>
        /// The left and right mode buttons; at any time one is tinted as pressed and disabled, so
        /// only the other can be clicked.
        /// </summary>
        Button[] _switchButtons;
        /// <summary>
        /// Holds the map layout (rlMap) and the listing layout (llListing); ShowNext toggles
        /// between them.
        /// </summary>
        ViewSwitcher _vsSearchResults;

        MapView _mvSearchResults;
        MyLocationOverlay _myLocationOverlay;
        /// <summary>
        /// Replaced as a whole by RefreshMap on each refresh; its Center and spans drive every zoom
        /// calculation.
        /// </summary>
        EntryItemizedOverlay _entriesOverlay;
        /// <summary>
        /// Null while no pin is shown, and btnPinClick uses that to decide between dropping and
        /// removing the pin.
        /// </summary>
        PinItemOverlay _pio;
        Location _lastLocation;

        ImageButton _btnMyLocation, _btnPinLocation, _btnFavourites;
        ListView _lvResults;
        EntryListAdapter _entriesListAdapter;
        /// <summary>
        /// Stays null until location tracking starts, so OnResume and OnPause only re-register or
        /// remove updates once tracking has been started.
        /// </summary>
        LocationManager _locationManger;
        View _vMapButtons;
        ProgressDialog _progressDiag;
        ImageView _pin;

        /// <summary>
        /// Serialises RefreshSearchResults calls from pool threads, so two refreshes never
        /// interleave populating the provider with rebuilding the overlay.
        /// </summary>
        protected object _resultLocker = new object();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Locks the screen to portrait only on KitKat and later; earlier versions keep the
            // default orientation.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            SetContentView(Resource.Layout.search_results);

            // Must be fetched before setColors, which reads every colour from
            // _dp.CurrentConfiguration.
            _dp = DataProvider.GetInstance();

            // We need this because the configs could have changed since the layout was inflated
            setColors();

            SetSwitchButtons();

            // Set up the ListView
            _lvResults = (ListView)FindViewById(Resource.Id.lvResults);
            // Positions with no entry are ignored; otherwise ItemDetail is opened with the entry's
            // Id in the EntryId extra.
            _lvResults.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e)
                                        {
                                            Entry entry = _entriesListAdapter.GetEntryItem(e.Position);
                                            if (entry != null)
                                            {
                                                var intent = new Intent(this, typeof (ItemDetail));
                                                intent.PutExtra("EntryId", entry.Id);
                                                StartActivity(intent);
                                            }
                                        };

            // The adapter is created once; refreshes call NotifyDataSetChanged on it instead of
            // replacing it.
            _entriesListAdapter = new EntryListAdapter(this, _dp);
            _lvResults.Adapter = _entriesListAdapter;

            // Load the ViewSwitcher and map
            _vsSearchResults = (ViewSwitcher)FindViewById(Resource.Id.vsSearchResults);
            // The layout may start on either child, so ShowNext flips once when it does not match
            // the saved mode; for example, mode Map with llListing showing switches to rlMap.
            if ((_dp.SearchMode == SearchResultsMode.Map
                 && _vsSearchResults.CurrentView.Id != Resource.Id.rlMap)
                || (_dp.SearchMode == SearchResultsMode.Listing
                    && _vsSearchResults.CurrentView.Id != Resource.Id.llListing))
                _vsSearchResults.ShowNext();

            _mvSearchResults = FindViewById<MapView>(Resource.Id.mvSearchResults);
            _mvSearchResults.Clickable = true;
            // Starting zoom only; SetMapZoom replaces it through ZoomToSpan once a center is
            // known.
            _mvSearchResults.Controller.SetZoom(10);

            // No cached results, so they are fetched in the background and RefreshMap builds the
            // overlay and zoom; SetUpMap is skipped on this path, so the pin for a Pin search is
            // created here instead.
            if (_dp.LocationSearchResultList.Count == 0)
            {
                ThreadPool.QueueUserWorkItem(state => RefreshSearchResults(true));
                ShowLoadingDiag();

                if (_dp.SearchType == LocationSearchType.Pin && _dp.PinLocation != null)
                    CreatePin(_dp.PinLocation);
            }
            else
                SetUpMap();
        }

        /// <summary>
        /// Redraws the list from the adapter's current data when the activity returns from being
        /// stopped, for example after ItemDetail.
        /// </summary>
        protected override void OnRestart()
        {
            _entriesListAdapter.NotifyDataSetChanged();
            base.OnRestart();
        }

        /// <summary>
        /// Clears the adapter's entries and disposes the adapter, map and overlay; a dialog still
        /// showing when its activity is destroyed is reported as a leaked window, hence the
        /// dismiss.
        /// </summary>
        protected override void OnDestroy()
        {
            _entriesListAdapter.Entries.Clear();
            _entriesListAdapter.Dispose();
            _mvSearchResults.Dispose();
            if (_entriesOverlay != null)
                _entriesOverlay.Dispose();
            if (_progressDiag != null && _progressDiag.IsShowing)
                _progressDiag.Dismiss();

            GC.Collect();
            base.OnDestroy();
        }

        /// <summary>
        /// Back always goes to Home and finishes this activity instead of returning to whatever is
        /// below it in the stack.
        /// </summary>
        public override void OnBackPressed()
        {
            GoToHome();
        }

        /// <summary>
        /// Required by MapActivity; this map never shows a route.
        /// </summary>
        protected override bool IsRouteDisplayed
        {
            get { return false; }
        }

        /// <summary>
        /// Re-enables the location overlay and updates only for the parts already created, pairing
        /// with OnPause so no fixes arrive while the activity is in the background.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (_myLocationOverlay != null) _myLocationOverlay.EnableMyLocation();
            if (_locationManger != null) StartLocationUpdates();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_myLocationOverlay != null) _myLocationOverlay.DisableMyLocation();
            if (_locationManger != null) _locationManger.RemoveUpdates(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_locationManger != null) _locationManger.RemoveUpdates(this);
        }

        /// <summary>
        /// Finishing after StartActivity takes this activity out of the back stack.
        /// </summary>
        protected void GoToHome()
        {
            Intent intent = new Intent(this, typeof(Home));
            StartActivity(intent);
            Finish();
        }

        #region Load Content

        /// <summary>
        /// One dialog is created lazily and reused; Show is posted through RunOnUiThread so this
        /// can be called from any thread.
        /// </summary>
        protected void ShowLoadingDiag()
        {
            if (_progressDiag == null)
                _progressDiag = new ProgressDialog(this) { Indeterminate = true };

            _progressDiag.SetMessage("Loading results...");
            RunOnUiThread(() => _progressDiag.Show());
        }

        /// <summary>
        /// Runs on a pool thread; refreshEntriesList is passed straight to PopulateSearchResults
        /// and is true from OnCreate and the favourites toggle, false from location and pin moves.
        /// The UI delegate is only posted while the lock is held, so it may run after the lock is
        /// released.
        /// </summary>
        protected void RefreshSearchResults(bool refreshEntriesList)
        {
            lock (_resultLocker)
            {
                _dp.PopulateSearchResults(refreshEntriesList);
                RefreshMap();

                RunOnUiThread(delegate
                                  {
                                      _entriesListAdapter.NotifyDataSetChanged();
                                      // The no-results text is shown only when the provider's
                                      // result list is empty.
                                      if (_dp.LocationSearchResultList.Count == 0)
                                          FindViewById<TextView>(Resource.Id.tvNoResults).Visibility = ViewStates.Visible;
                                      else
                                          FindViewById<TextView>(Resource.Id.tvNoResults).Visibility = ViewStates.Gone;

                                      if (_progressDiag != null && _progressDiag.IsShowing)
                                          _progressDiag.Dismiss();
                                  });
            }
        }

        /// <summary>
        /// Builds the new overlay off the UI thread from the current results, using the markers
        /// drawable resized to 45 by 45, then swaps it in on the UI thread.
        /// </summary>
        protected void RefreshMap()
        {
            // RemoveAllViews clears child views attached to the MapView, not its overlays, and
            // only runs once an entries overlay exists and the overlay list is non-empty.
            if (_entriesOverlay != null && _mvSearchResults.Overlays != null && _mvSearchResults.Overlays.Count > 0)
                RunOnUiThread(() => _mvSearchResults.RemoveAllViews());

            BitmapDrawable markerBitmapDrawable = (BitmapDrawable)Resources.GetDrawable(Resource.Drawable.markers);
            AndroidHelpers.ResizeBitmapDrawable(45, 45, ref markerBitmapDrawable);
            var entriesOverlay = new EntryItemizedOverlay(this, _dp.LocationSearchResultList, markerBitmapDrawable, _mvSearchResults);

            RunOnUiThread(delegate
                              {
                                  // The old entries overlay is taken off here, on the UI thread
                                  // like every change of the overlay list, so markers are not
                                  // drawn twice.
                                  _mvSearchResults.Overlays.Remove(_entriesOverlay);
                                  // The field is assigned on the UI thread right before
                                  // SetMapZoom, so the zoom reads the new overlay's Center and
                                  // spans.
                                  _entriesOverlay = entriesOverlay;
                                  // Inserting at index 0 draws the results first, beneath the pin
                                  // and my-location overlays added later.
                                  _mvSearchResults.Overlays.Insert(0, _entriesOverlay);
                                  SetMapZoom();
                                  _mvSearchResults.Invalidate();
                              });
        }

        /// <summary>
        /// Used when cached results exist; the center is taken from the current location, town, pin
        /// or configured center, in that order of checks.
        /// </summary>
        protected void SetUpMap()
        {
            GeoPoint point;

            #region Set Map Center
            // A MyLocation search with no CurrentLocation yet falls through to the configured
            // center.
            if (_dp.SearchType == LocationSearchType.MyLocation && _dp.CurrentLocation != null)
                point = AndroidHelpers.GetGeoPoint(_dp.CurrentLocation.Latitude, _dp.CurrentLocation.Longitude);
            else if (_dp.SearchType == LocationSearchType.Town)
                point = AndroidHelpers.GetGeoPoint(_dp.SearchTown.Latitude, _dp.SearchTown.Longitude);
            else if (_dp.SearchType == LocationSearchType.Pin && _dp.PinLocation != null)
            {
                point = _dp.PinLocation;
                // The pin is created here because OnCreate only creates it on the empty-results
                // path.
                CreatePin(_dp.PinLocation);
            }
            else
                point = AndroidHelpers.GetGeoPoint(_dp.CurrentConfiguration.CenterLatitude, _dp.CurrentConfiguration.CenterLongitude);
			
            _mvSearchResults.Controller.SetCenter(point);
            #endregion

            #region Create the overlay
            // Unlike RefreshMap, this overlay uses the dot drawable unresized and is appended to
            // the end of the overlay list.
            _entriesOverlay = new EntryItemizedOverlay(this, _dp.LocationSearchResultList, Resources.GetDrawable(Resource.Drawable.dot), _mvSearchResults);
            _mvSearchResults.Overlays.Add(_entriesOverlay);
            #endregion

            #region Zoom and onChange events
            // Depending on the search type, adjust the map settings
            SetMapZoom();
            #endregion

        }

        /// <summary>
        /// All and Area zoom around the results' own center, MyLocation starts location tracking,
        /// and Pin and Town zoom around those points, doing nothing when the point is null.
        /// </summary>
        protected void SetMapZoom()
        {

            switch (_dp.SearchType)
            {
                case LocationSearchType.All: // Default if no search parameters where used
                    SetZoom();
                    break;

                case LocationSearchType.Area:
                    SetZoom();
                    break;

                case LocationSearchType.MyLocation:
                    SetMyLocation(true);
                    break;

                case LocationSearchType.Pin:
                    if (_dp.PinLocation != null)
                        SetZoomWithCenter(_dp.PinLocation);
                    break;

                case LocationSearchType.Town:
                    if (_dp.SearchTown != null)
                        SetZoomWithCenter(AndroidHelpers.GetGeoPoint(_dp.SearchTown.Latitude, _dp.SearchTown.Longitude));
                    break;
            }
        }

        protected void SetMapCenter(GeoPoint center)
        {
            _mvSearchResults.Controller.AnimateTo(center);
        }

        /// <summary>
        /// A results center with zero latitude or zero longitude counts as no results, and the map
        /// keeps its current zoom.
        /// </summary>
        protected void SetZoom()
        {
            if (_entriesOverlay != null && _entriesOverlay.Center != null                 
                && (_entriesOverlay.Center.LatitudeE6 != 0 && _entriesOverlay.Center.LongitudeE6 != 0)
                )
                SetZoomWithCenter(_entriesOverlay.Center);
        }

        /// <summary>
        /// Expects _entriesOverlay to be set; every caller in this class assigns or checks it
        /// first. The span grows so that results centered elsewhere still fit around the given
        /// center.
        /// </summary>
        protected void SetZoomWithCenter(GeoPoint center)
        {
            // The offset is doubled because the view is centered on center, so the results' center
            // needs that much room on both sides; for example, a lat span of 200,000 and an offset
            // of 100,000 give 400,000.
            int origLatDiff = Math.Abs(center.LatitudeE6 - _entriesOverlay.Center.LatitudeE6);
            int origLonDiff = Math.Abs(center.LongitudeE6 - _entriesOverlay.Center.LongitudeE6);

            int latSpan = _entriesOverlay.LatSpanE6 + origLatDiff * 2;
            int lonSpan = _entriesOverlay.LonSpanE6 + origLonDiff * 2;
            
            // If we are showing the users current location (if the setting is turned on) 
            // then expand the view area if needs be so that it is displayed on the map also
            if (_dp.ShowCurrentLocation && _dp.CurrentLocation != null && _dp.SearchType != LocationSearchType.MyLocation)
            {
                switch (_dp.SearchType)
                {
                    case LocationSearchType.Area:
                    case LocationSearchType.All:
                        // Both tests use the old center, before it is reassigned below. Example:
                        // center 51,500,000, user at 51,700,000 and latSpan 400,000 give latTest
                        // 200,000 + 200,000 = 400,000, and the new center becomes 51,600,000.
                        int latTest = Math.Abs(center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1E6)) + latSpan / 2;
                        int lonTest = Math.Abs(center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1E6)) + lonSpan / 2;

                        // Moves the center halfway toward the user; integer division by 2
                        // truncates toward zero.
                        center = new GeoPoint(center.LatitudeE6 - (center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1E6)) / 2, center.LongitudeE6 - (center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1E6)) / 2);

                        latSpan = Math.Max(latSpan, latTest);
                        lonSpan = Math.Max(lonSpan, lonTest);
                        break;

                    case LocationSearchType.Town:                        
                    case LocationSearchType.Pin:
                        // Town and Pin keep their center and widen the span to twice the distance
                        // to the user, which puts the user at the edge; a distance of 150,000
                        // gives 300,000.
                        latTest = Math.Abs(center.LatitudeE6 - (int)(_dp.CurrentLocation.Latitude * 1E6)) * 2;
                        lonTest = Math.Abs(center.LongitudeE6 - (int)(_dp.CurrentLocation.Longitude * 1E6)) * 2;
                        latSpan = Math.Max(latSpan, latTest);
                        lonSpan = Math.Max(lonSpan, lonTest);
                        break;
                }
            }

            // The map animates to the center first, then ZoomToSpan adds a 10% latitude and a 5%
            // longitude margin, so 400,000 becomes 440,000.
            SetMapCenter(center);

            _mvSearchResults.Controller.ZoomToSpan(latSpan + (int)(latSpan * 0.1f), lonSpan + (int)(lonSpan * 0.05f));
        }

        /// <summary>
        /// Acts only while no overlay exists. Without tracking, one first fix sets CurrentLocation
        /// and re-zooms; with tracking, LocationManager updates start. The overlay is added to the
        /// map either way.
        /// </summary>
        protected void SetMyLocation(bool trackLocation)
        {

            if (_myLocationOverlay == null)
            {
                _myLocationOverlay = new MyLocationOverlay(this, _mvSearchResults);
                _myLocationOverlay.EnableMyLocation();

                // If we don't want to track the users location, just zoom to the area and stop
                // and add the icon to the map
                if (!trackLocation)
                {
                    // The first-fix callback is posted to the UI thread, and the null checks cover
                    // btnHereClick having removed the overlay in the meantime.
                    _myLocationOverlay.RunOnFirstFix(() => RunOnUiThread(delegate
                    {
                        if (_mvSearchResults != null && _myLocationOverlay != null && _myLocationOverlay.MyLocation != null)
                        {
                            _dp.CurrentLocation = _myLocationOverlay.LastFix;
                            SetZoom();
                        }
                    }));
                }
                else if (trackLocation && _locationManger == null)
                {
                    _locationManger = (LocationManager)GetSystemService(Context.LocationService);
                    StartLocationUpdates();
                }

                _mvSearchResults.Overlays.Add(_myLocationOverlay);
            }
        }

        /// <summary>
        /// Clearing CurrentLocation makes OnLocationChanged accept the next fix through its null
        /// branch. GPS is asked for 5000 ms and 100 m and the network for 500 ms and 100 m, both
        /// reporting to this activity.
        /// </summary>
        protected void StartLocationUpdates()
        {
            if (_locationManger == null)
                _locationManger = (LocationManager)GetSystemService(Context.LocationService);

            _dp.CurrentLocation = null;

            // Get location updates from the gps, and from the network
            _locationManger.RequestLocationUpdates(LocationManager.GpsProvider, 5000, 100, this);
            _locationManger.RequestLocationUpdates(LocationManager.NetworkProvider, 500, 100, this);
        }

        /// <summary>
        /// Wires btnMore to Search, which finishes this activity. The button for the current mode
        /// is tinted pressed and disabled; in Listing mode that is btnRight, so right means listing
        /// and left means map.
        /// </summary>
        protected void SetSwitchButtons()
        {
            Button btnMore = FindViewById<Button>(Resource.Id.btnMore);
            btnMore.Click += delegate
            {
                Intent intent = new Intent(this, typeof(Search));
                StartActivity(intent);
                Finish();
            };

            if (_dp.SearchMode == SearchResultsMode.Listing)
            {
                LayerDrawable backgroundDrawable = (LayerDrawable)((Button)FindViewById(Resource.Id.btnRight)).Background;
                backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                ((Button)FindViewById(Resource.Id.btnRight)).Enabled = false;
            }
            else
            {
                LayerDrawable backgroundDrawable = (LayerDrawable)((Button)FindViewById(Resource.Id.btnLeft)).Background;
                backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                ((Button)FindViewById(Resource.Id.btnLeft)).Enabled = false;
            }

            // The array is built once, but the loop below adds a click handler on every call, and
            // only OnCreate calls this.
            if (_switchButtons == null)
                _switchButtons = new Button[] { (Button)FindViewById(Resource.Id.btnLeft), (Button)FindViewById(Resource.Id.btnRight) };

            foreach (Button btn in _switchButtons)
            {
                btn.Click += delegate(object sender, EventArgs e)
                                 {
                                     // Flips the view, resets both buttons to the normal tint and
                                     // enabled, then marks the sender pressed and disabled; the
                                     // mode is then read from the view actually shown.
                                     _vsSearchResults.ShowNext();

                                     foreach (Button b in _switchButtons)
                                     {
                                         LayerDrawable backgroundDrawable = (LayerDrawable)b.Background;
                                         backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                                         b.Enabled = true;
                                     }

                                     Button btnPressed = (Button)sender;
                                     LayerDrawable backgroundDrawablePressed = (LayerDrawable)btnPressed.Background;
                                     backgroundDrawablePressed.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                                     btnPressed.Enabled = false;

                                     // Set the search mode depending on the current view to the ViewSwitcher
                                     if (_vsSearchResults.CurrentView.Id == Resource.Id.rlMap)
                                         _dp.SearchMode = SearchResultsMode.Map;
                                     else
                                         _dp.SearchMode = SearchResultsMode.Listing;

                                     // The map button bar follows the new mode.
                                     SetPinAndLocationButtons();
                                 };
            }

            SetPinAndLocationButtons();

            // Just do this once or we will have repeating views
            _btnFavourites = FindViewById<ImageButton>(Resource.Id.btnFavourites);
            _btnFavourites.Click += btnFavouritesClick;

            _btnMyLocation = FindViewById<ImageButton>(Resource.Id.btnMyLocation);
            // A MyLocation search hides the button but keeps its space, and attaches no click
            // handler.
            if (_dp.SearchType == LocationSearchType.MyLocation)
                _btnMyLocation.Visibility = ViewStates.Invisible;
            else
                _btnMyLocation.Click += btnHereClick;

            _btnPinLocation = FindViewById<ImageButton>(Resource.Id.btnPinLocation);
            _btnPinLocation.Click += btnPinClick;

            Button btnHome = FindViewById<Button>(Resource.Id.btnHome);
            btnHome.Click += delegate
            {
                GoToHome();
            };
        }

        /// <summary>
        /// The map button bar is visible only on the map view and not during a Pin search.
        /// </summary>
        protected void SetPinAndLocationButtons()
        {
            if (_vMapButtons == null)
                _vMapButtons = FindViewById<View>(Resource.Id.llMapButton);

            if (_dp.SearchMode == SearchResultsMode.Map && _dp.SearchType != LocationSearchType.Pin)
                _vMapButtons.Visibility = ViewStates.Visible;
            else
                _vMapButtons.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Tints the first layer of each bar and button with a configured colour, prefixed with "#"
        /// for Color.ParseColor. Dispose here releases the managed peers; the views stay in the
        /// layout and are looked up again later.
        /// </summary>
        protected void setColors()
        {
            RelativeLayout rlTopBar = (RelativeLayout)FindViewById(Resource.Id.rlTopBar);
            LayerDrawable backgroundDrawable = (LayerDrawable)rlTopBar.Background;
            backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
            rlTopBar.Invalidate();
            rlTopBar.Dispose();
            backgroundDrawable.Dispose();

            var btnArray = new Button[] { (Button)FindViewById(Resource.Id.btnHome), (Button)FindViewById(Resource.Id.btnMore), (Button)FindViewById(Resource.Id.btnLeft), (Button)FindViewById(Resource.Id.btnRight) };

            foreach (Button btn in btnArray)
            {
                // The cast fails when a background is not a LayerDrawable, and the catch then
                // tints the whole background with Multiply instead of SrcIn.
                try
                {
                    LayerDrawable bg = (LayerDrawable)btn.Background;
                    bg.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                }
                catch
                {
                    // This is needed for the API < 11 solid color backgrounds
                    btn.Background.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.Multiply);
                }
                btn.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
                btn.Dispose();
            }

            var imageButtons = new ImageButton[] { FindViewById<ImageButton>(Resource.Id.btnMyLocation), FindViewById<ImageButton>(Resource.Id.btnPinLocation), FindViewById<ImageButton>(Resource.Id.btnFavourites) };
            foreach (ImageButton btn in imageButtons)
            {
                LayerDrawable bg = (LayerDrawable)btn.Background;
                bg.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                btn.Dispose();
            }

            RelativeLayout rlBottomBar = (RelativeLayout)FindViewById(Resource.Id.rlBottomBar);
            LayerDrawable backgroundDrawableBottom = (LayerDrawable)rlBottomBar.Background;
            backgroundDrawableBottom.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
            rlBottomBar.Invalidate();
            backgroundDrawableBottom.Dispose();
            rlBottomBar.Dispose();

            // The logo changes only when a URL is configured; otherwise the layout's image stays.
            if (!String.IsNullOrEmpty(_dp.CurrentConfiguration.LogoUrl))
            {
                ImageView ivLogo = FindViewById<ImageView>(Resource.Id.ivLogo);
                ivLogo.SetImageDrawable(ImageManager.Instance.GetImage(_dp.CurrentConfiguration.LogoUrl));
                ivLogo.Dispose();
            }
        }

        #endregion

        #region Button Events

        /// <summary>
        /// Toggles the favourites filter, tints the button to match, then shows the dialog and
        /// re-fetches with refreshEntriesList true.
        /// </summary>
        protected void btnFavouritesClick(object sender, EventArgs e)
        {
            _dp.ShowFavouritesOnly = !_dp.ShowFavouritesOnly;

            if (_dp.ShowFavouritesOnly)
            {
                LayerDrawable backgroundDrawable = (LayerDrawable)((ImageButton)sender).Background;
                backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            }
            else
            {
                LayerDrawable backgroundDrawable = (LayerDrawable)((ImageButton)sender).Background;
                backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            }
            ((ImageButton)sender).Invalidate();

            ShowLoadingDiag();
            ThreadPool.QueueUserWorkItem(state => RefreshSearchResults(true));
        }

        /// <summary>
        /// The first press drops a pin at the map's current center; the second removes it and
        /// resets PinLocation to the configured center rather than to null.
        /// </summary>
        protected void btnPinClick(object sender, EventArgs e)
        {
             if (_pio == null)            
            {
                CreatePin(_mvSearchResults.MapCenter);
            }
            else
            {
                _mvSearchResults.Overlays.Remove(_pio);
                _mvSearchResults.Invalidate();
                _pio = null;
                _dp.PinLocation = AndroidHelpers.GetGeoPoint(_dp.CurrentConfiguration.CenterLatitude, _dp.CurrentConfiguration.CenterLongitude);
            }
        }

        /// <summary>
        /// Toggles showing the user. Turning it off removes the overlay and nulls it, so the next
        /// press builds a fresh one, since SetMyLocation acts only while the overlay is null.
        /// </summary>
        protected void btnHereClick(object sender, EventArgs e)
        {
            _dp.ShowCurrentLocation = !_dp.ShowCurrentLocation;

            if (_dp.ShowCurrentLocation)
            {
                LayerDrawable backgroundDrawable = (LayerDrawable)((ImageButton)sender).Background;
                backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
                SetMyLocation(false);
            }
            else
            {
                LayerDrawable backgroundDrawable = (LayerDrawable)((ImageButton)sender).Background;
                backgroundDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);

                if (_myLocationOverlay != null)
                {
                    _mvSearchResults.Overlays.Remove(_myLocationOverlay);
                    _myLocationOverlay.DisableMyLocation();
                    _myLocationOverlay = null;
                }
            }

            ((ImageButton)sender).Invalidate();
        }

        #endregion

        #region ILocationListener Members

        /// <summary>
        /// Acts only in a MyLocation search and takes the first fix, or one at least 100 m from the
        /// last. It then re-registers GPS alone, dropping the network provider. Example: a first
        /// network fix is accepted, and a later fix 50 m away is ignored.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            if (_dp.SearchType == LocationSearchType.MyLocation)
            {
                if (_dp.CurrentLocation == null || location.DistanceTo(_dp.CurrentLocation) >= 100)
                {
                    _locationManger.RemoveUpdates(this);
                    _locationManger.RequestLocationUpdates(LocationManager.GpsProvider, 5000, 100, this);
                    _dp.CurrentLocation = location;
                    // Centering is posted to the UI thread, and the refresh keeps the entries list
                    // with refreshEntriesList false.
                    RunOnUiThread(() => _mvSearchResults.Controller.SetCenter(AndroidHelpers.GetGeoPoint((float)location.Latitude, (float)location.Longitude)));
                    ThreadPool.QueueUserWorkItem(state => RefreshSearchResults(false));
                }
            }
        }

        /// <summary>
        /// Provider changes only raise a toast; the registrations stay as they were.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            Toast.MakeText(this, "Location updates stopped", ToastLength.Short).Show();
        }

        public void OnProviderEnabled(string provider)
        {
            Toast.MakeText(this, "Location updates started", ToastLength.Short).Show();
        }

        /// <summary>
        /// Status changes are ignored.
        /// </summary>
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }

        #endregion

        /// <summary>
        /// Adds a PinItemOverlay at the point and redraws the map. Each pin move stores the new
        /// position in the provider, and only a Pin search re-fetches the results.
        /// </summary>
        protected void CreatePin(GeoPoint point)
        {
            _pio = new PinItemOverlay(this, Resources.GetDrawable(Resource.Drawable.pin), _mvSearchResults, point);
            _mvSearchResults.Overlays.Add(_pio);
            _mvSearchResults.Invalidate();

            _pio.onPinPositionMoved += delegate(object sender, PinItemOverlay.PinPositionMovedEventArgs e)
                                           {
                                               Android.Util.Log.Debug("PinOverlay", "Up 4");

                                               _dp.PinLocation = e.PinPostion;

                                               Android.Util.Log.Debug("PinOverlay", "Up 5");

                                               if (_dp.SearchType == LocationSearchType.Pin)
                                               {
                                                   ShowLoadingDiag();
                                                   // Queued like the refreshes elsewhere, so the
                                                   // UI thread that raises the pin event is not held.
                                                   ThreadPool.QueueUserWorkItem(state => RefreshSearchResults(false));
                                               }

                                               Android.Util.Log.Debug("PinOverlay", "Up 6");
                                           };

        }
    }
}
