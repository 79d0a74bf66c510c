/*
 * Shows the current search results as markers on a Google map and keeps the user's location up to
 * date. OnResume starts location updates and clears old markers. If the shared DataProvider has no
 * results yet, OnResume fills them on a worker thread before calling RefreshMap. RefreshMap fits
 * the camera to the results and draws one marker per entry; when a pin icon is not ready it stops,
 * and UpdatedImage caches the icon and calls RefreshMap again. A long press places a single search
 * pin whose position goes to the DataProvider, and tapping an info window opens either the search
 * screen or the detail of the matching entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;

using Android.Views;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

using Buzz.Shared;
using Shared;

namespace AroundMe
{
    public class ResultsMapFragment : SupportMapFragment, Buzz.Droid.IImageUpdated, ILocationListener
    {
        private ResultsMap _parent;
        private DataProvider _dp;

        /// <summary>
        /// Pin icons keyed by image URL; only UpdatedImage adds to this cache.
        /// </summary>
        private Dictionary<string, Bitmap> _icons = new Dictionary<string, Bitmap>();
        /// <summary>
        /// Maps each entry Id to its marker, so that an info window click can be traced back to its
        /// entry.
        /// </summary>
        private Dictionary<string, Marker> _markerDictionary = new Dictionary<string, Marker>();

        /// <summary>
        /// The single search pin placed by a long press; it stays null until the first press.
        /// </summary>
        private Marker _aroundMeMarker;

        private LocationManager _locationManager;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The hosting activity must be a ResultsMap, because the DataProvider is taken from
            // its field.
            _parent = Activity as ResultsMap;
            _dp = _parent._dp;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = base.OnCreateView(inflater, container, savedInstanceState);

            Map.MapLongClick += (sender, e) => {
                            
                // Only one pin exists at a time, so the old pin is removed before the new one is
                // added.
                if(_aroundMeMarker != null)
                {
                    _aroundMeMarker.Remove();
                }

                MarkerOptions options = new MarkerOptions();
                options.SetPosition(e.P0);
                options.SetTitle("Search Pin");
                options.SetSnippet("Use the Pin option on the search screen to search in this area.");
                
                // The pin's position is handed to the DataProvider so that the search screen can
                // use it.
                _dp.updatePinLocation(e.P0);

                _aroundMeMarker = Map.AddMarker(options);
                _aroundMeMarker.ShowInfoWindow();
            };

            Map.InfoWindowClick += (sender, e) => {
                
                // Equals is called on the tapped marker, so while no pin exists the test simply
                // fails.
                if(e.P0.Equals(_aroundMeMarker))
                {
                    Intent intent = new Intent(Activity, typeof(Search));
                    Activity.StartActivity(intent);
                }
                else
                {
                    // Finds the entry by its marker. If no marker matches, FirstOrDefault gives a
                    // default pair whose Key is null, and that null is passed as EntryId.
                    var selectedEntryId = _markerDictionary.Where(x => x.Value.Equals(e.P0)).FirstOrDefault().Key;
                    Intent intent = new Intent(Activity, typeof(ItemDetail));
                    intent.PutExtra("EntryId", selectedEntryId);
                    
                    Activity.StartActivity(intent);
                }                                                
            };

            Map.MyLocationEnabled = true;

            _locationManager = Activity.GetSystemService("location") as LocationManager;

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The enabled-only flag means a null provider is returned when every provider is off.
            // Then there is no last fix and no updates to ask for.
            string provider = _locationManager.GetBestProvider(new Criteria(), true);

            Location location = provider == null ? null : _locationManager.GetLastKnownLocation(provider);
            if (location != null)
            {
                OnLocationChanged(location);
            }

            // Asks for updates at most every 30000 ms with no minimum distance; OnPause removes
            // them again.
            if (provider != null)
                _locationManager.RequestLocationUpdates(provider, 30000, 0, this);

            // Markers from the previous showing are removed from the map and forgotten before the
            // results are drawn again.
            foreach (var marker in _markerDictionary.Values.ToList())
            {
                marker.Remove();             
            }

            _markerDictionary.Clear();

            if (_dp.LocationSearchResultList.Count == 0)
            {
                // Fills the results on the thread pool. The redraw is posted back to the UI thread
                // only if the fragment still has an activity.
                ThreadPool.QueueUserWorkItem(state =>
                {                                        
                    _dp.PopulateSearchResults(true);

                    if (Activity != null)
                    {
                        Activity.RunOnUiThread(() => { RefreshMap(); });
                    }
                });
            }

            else
            {
                RefreshMap();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            _locationManager.RemoveUpdates(this);

            if (_aroundMeMarker != null)
            {
                // The pin stays on the map while the fragment is paused; only its info window is
                // closed.
                _aroundMeMarker.HideInfoWindow();
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance of this fragment; it guards the adding and
        /// recording of markers.
        /// </summary>
        private static object locker = new object();
        public void RefreshMap()
        {
            if (_dp.LocationSearchResultList.Count == 0)
            {
                // When TypeFlag is "F" and a NoResultsMessage is set, the message is shown in a
                // dialog; otherwise a long toast reports that there are no results.
                if((Activity as ResultsMap).TypeFlag == "F" && (Activity as ResultsMap).NoResultsMessage != null)
                {
                    AndroidHelpers.SupportAlertDialogFragment dialog =
                    AndroidHelpers.SupportAlertDialogFragment.NewInstance("No Results",
                                                        (Activity as ResultsMap).NoResultsMessage,
                                                         "OK",
                                                         null);
                    dialog.Show(
                                  this.FragmentManager,
                                  "noResultsDialog");
                }
                else
                {
                    Toast.MakeText(Activity, "No search results", ToastLength.Long).Show();
                }
                return;
            }

            // The camera is fitted to the results before any marker is drawn.
            SetInitialRegion(_dp.LocationSearchResultList);

                // Clears every marker, including the search pin, before the results are redrawn,
                // and forgets the cleared markers so the new ones are recorded.
                Map.Clear();
                _markerDictionary.Clear();

                foreach (var e in _dp.LocationSearchResultList)
                {                                  
                    Bitmap bm;
                    if (!_icons.ContainsKey(e.PinImageUrl))
                    {
                        // An icon that is not cached is requested at 200 by 200. A null result
                        // stops the whole redraw here, so later entries get no marker until
                        // UpdatedImage calls RefreshMap again.
                        bm = Buzz.Droid.ImageManager.Instance.GetImage(e.PinImageUrl, this, 200, 200, false);
                        if (bm == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        bm = _icons[e.PinImageUrl];
                    }

                    BitmapDescriptor icon = BitmapDescriptorFactory.FromBitmap(bm);
                    
                    LatLng latLng = new LatLng((double)e.Latitude, (double)e.Longitude);

                    MarkerOptions options = new MarkerOptions();
                    options.SetPosition(latLng);
                    options.SetTitle(e.Name);
                    options.InvokeIcon(icon);

                    lock (locker)
                    {
                        Marker m = Map.AddMarker(options);

                        // If two entries share an Id, only the first marker is recorded; the later
                        // one is still drawn, but an info window click on it finds no key.
                        if (!_markerDictionary.ContainsKey(e.Id))
                        {
                            _markerDictionary.Add(e.Id, m);
                        }
                    }
                }
            }
  
        

        public void UpdatedImage(Uri returnedImageUrl)
        {
            // Once the fragment is detached there is no activity and no map to redraw.
            if (Activity == null)
                return;

            Activity.RunOnUiThread(() =>
                {
                    var bm = Buzz.Droid.ImageManager.Instance.GetImage(returnedImageUrl.AbsoluteUri, null);
                    if (bm != null)
                    {
                        // An icon is cached once per absolute URI, and every returned icon
                        // triggers a full redraw.
                        if (!_icons.ContainsKey(returnedImageUrl.AbsoluteUri))
                        {
                            _icons.Add(returnedImageUrl.AbsoluteUri, bm);
                        }                        
                        
                        RefreshMap(); 
                    }
                });         
        }
        
        // map must already be set up for this to work
        public void SetInitialRegion(IList<Entry> entries)
        {
            // These zeros remain only for an empty list, and in that case the camera is not moved.
            double latitudeMax = 0;  double latitudeMin = 0;
            double longitudeMax = 0;  double longitudeMin = 0;

            if(entries.Count > 0)
            {
                // Each bound is found by sorting the entries on that coordinate and taking the
                // first one.
                latitudeMax = entries.OrderByDescending(i => i.Latitude).First().Latitude;
                latitudeMin = entries.OrderBy(i => i.Latitude).First().Latitude;
    
                longitudeMax = entries.OrderByDescending(i => i.Longitude).First().Longitude;
                longitudeMin = entries.OrderBy(i => i.Longitude).First().Longitude;

                int screenHeight = AndroidHelpers.GetScreenHeight();
                int screenWidth = AndroidHelpers.GetScreenWidth();
                int padding = AndroidHelpers.GetPixels(80);

                // A span below 0.2 degrees is widened by 0.2 on each side. For example, latitudes
                // 51.50 and 51.55 (span 0.05) become 51.30 to 51.75, so a single result still
                // gives bounds with area.
                double min = 0.2;

                double latDelta = latitudeMax - latitudeMin;
                if (latDelta < min)
                {
                    latitudeMin -= min;
                    latitudeMax += min;
                }

                double lonDelta = longitudeMax - longitudeMin;
                if (lonDelta < min)
                {
                    longitudeMin -= min;
                    longitudeMax += min;
                }


                LatLngBounds bounds = new LatLngBounds(new LatLng(latitudeMin, longitudeMin), new LatLng(latitudeMax, longitudeMax));
                               
                // Fits the bounds into the full screen size, using 80 converted by GetPixels as
                // padding.
                var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, screenWidth, screenHeight, padding);
                
                Map.MoveCamera(cameraUpdate);
            }                      
        }

        /// <summary>
        /// Called both by the LocationManager and directly by OnResume with the last known fix.
        /// Only zip code searches redraw the map when the location changes.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            _dp.CurrentLocation = location;
            if (_dp.SearchType == SearchType.ZipCode)
            {
                RefreshMap();
            }
        }

        public void OnProviderDisabled(string provider)
        {
            Toast.MakeText(Activity, "Location updates stopped", ToastLength.Short).Show();
        }

        public void OnProviderEnabled(string provider)
        {
            Toast.MakeText(Activity, "Location updates started", ToastLength.Short).Show();
        }

        /// <summary>
        /// Provider status changes are ignored.
        /// </summary>
        public void OnStatusChanged(string provider, Availability status, Bundle extras) { }
    }
}
