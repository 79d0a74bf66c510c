/*
 * Runs the launcher screen, which shows a gallery of home slides with a row of pager dots, and a
 * second activity that shows one slide's info page. On each resume, Home hands off to the Update
 * activity while an update runs, or when an empty slide list leads a cache-age check to start one.
 * Otherwise it loads the slides into the shared DataProvider and builds the gallery adapter on a
 * pool thread, attaching views back on the UI thread. OnStop drops the adapter so the next resume
 * rebuilds it. A slide click writes search settings into the DataProvider before opening the info,
 * events or results screen.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace AroundMe
{
    [Activity (Label = "My Ixnefen", MainLauncher = true, Theme = "@android:style/Theme.NoTitleBar", LaunchMode = LaunchMode.SingleTop)]
    public class Home : Activity
    {
        /// <summary>
        /// Shared singleton that holds the slide list, the selected index and the search settings,
        /// so they outlive this activity and reach the screens it launches.
        /// </summary>
        private DataProvider _dp;
        private ProgressBar _progressUndefined, _progressDefined;
        private TextView _tvProgress;
        private ViewSwitcher _vsHome;
        private CustomGallery _gHomeSliders;
        private HomeSliderAdapter _slideAdapter;
        /// <summary>
        /// One dot per slide, replaced as a whole on the UI thread by PopulateHomesliders; the
        /// selection handler indexes it by gallery position.
        /// </summary>
        private ImageView[] _pagerItems;
        private LinearLayout _llProgress;
        private ImageView _btnCancel;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            // Portrait is locked only on API 19 and later; older devices keep whatever orientation
            // the activity would otherwise use.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }

            this.SetContentView(Resource.Layout.Home);

            // Only the data provider is fetched here; the gallery and pager are built later, in
            // PopulateHomesliders, on a resume that finds the adapter missing.
            _dp = DataProvider.GetInstance();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            Android.Util.Log.Info("Home", "Result Recieved");

            // A cancelled result closes Home whichever request code it carries, 1 or 2, so backing
            // out of the Update screen leaves the app instead of coming back here.
            if(resultCode == Result.Canceled)
            {
                this.Finish();
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnStop()
        {
            AndroidHelpers.LogDebug("Home", "Onstop");
            // There is nothing to tear down if no adapter was built, for example when every resume
            // since OnCreate went to the Update screen.
            if (_slideAdapter != null)
            {
                _gHomeSliders.RemoveAllViewsInLayout();

                // PopulateHomesliders treats a null adapter as a signal to rebuild, so clearing
                // the field here is what makes the next OnResume repopulate. The pool thread
                // disposes the adapter taken now, not whatever the field holds when it runs.
                HomeSliderAdapter slideAdapter = _slideAdapter;
                _slideAdapter = null;
                ThreadPool.QueueUserWorkItem(state =>
                    {
                        // The dispose runs on a pool thread after the gallery has dropped its
                        // child views.
                        slideAdapter.Dispose();
                    }
                );
            }

            base.OnStop();
        }

        protected override void OnResume()
        {
            // While an update is in progress, slides are not loaded at all; Home waits for the
            // Update activity's result.
            if (UpdateManager.IsUpdating)
            {
                AndroidHelpers.LogDebug("Home", "Launching Update Activity (a)");
                Intent i = new Intent(this, typeof(Update));
                // SingleTop keeps a repeated resume from stacking a second Update screen when one
                // is already on top.
                i.AddFlags(ActivityFlags.SingleTop);
                this.StartActivityForResult(i, 1);
            }
            else
            {
                // The slide list is loaded first, because both the count check below and the
                // adapter read HomeSliderList.
                _dp.PopulateHomeSliders();

                if (_dp.HomeSliderList.Count > 0)
                {
                    AndroidHelpers.LogDebug("Home", "Homeslide list empty");

                    // Building the adapter and pager off the UI thread keeps resume from waiting
                    // on it; PopulateHomesliders posts its view changes back with RunOnUiThread.
                    ThreadPool.QueueUserWorkItem(state =>
                        {
                            this.PopulateHomesliders();
                        }
                    );

                }
                else
                {
                    // With no slides, IsUpdating is read again after CheckCacheAge. If it is now
                    // set, the Update screen opens with request code 2; otherwise Home stays
                    // without a gallery.
                    UpdateManager.GetInstance().CheckCacheAge();
                    if (UpdateManager.IsUpdating)
                    {
                        AndroidHelpers.LogDebug("Home", "Launching Update Activity (b)");
                        Intent i = new Intent(this, typeof(Update));
                        i.AddFlags(ActivityFlags.SingleTop);
                        this.StartActivityForResult(i,2);
                    }
                }
            }

            base.OnResume();
        }

        protected override void OnDestroy ()
        {
            // Disposes the managed wrappers of the views and the adapter; each is null-checked
            // because resumes that go to the Update screen never create them.
            if(_vsHome != null) { _vsHome.Dispose(); }
            if(_gHomeSliders != null) { _gHomeSliders.Dispose(); }

            if(_slideAdapter != null) { _slideAdapter.Dispose(); }

            if(_progressDefined != null) { _progressDefined.Dispose(); }
            if(_progressUndefined != null) { _progressUndefined.Dispose(); }
            if(_llProgress != null) { _llProgress.Dispose(); }
            if(_tvProgress != null) { _tvProgress.Dispose(); }

            if(_pagerItems != null)
            {
                foreach(var iv in _pagerItems)
                {
                    iv.Dispose();
                }
            }

            System.GC.Collect();
            base.OnDestroy();
        }

        public override void OnBackPressed ()
        {
            // Back ends Home directly rather than using the default handling.
            this.Finish();
        }

        // Synchronized, so two resumes in quick succession rebuild one after the other, and the
        // second finds the adapter the first built.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void PopulateHomesliders()
        {
            // Rebuilds when OnStop has cleared the adapter or the previous one had no slides;
            // otherwise a repeat call returns without touching the views.
            if(_slideAdapter == null || _slideAdapter.Count == 0)
            {
                AndroidHelpers.LogDebug("Home", "Populating home slide adapter");
                // The gallery is looked up and its handlers attached only the first time, so a
                // rebuild reuses it without adding a second click or selection handler.
                if(_gHomeSliders == null)
                {
                    _gHomeSliders = this.FindViewById<CustomGallery>(Resource.Id.gHomeSliders);
                    _gHomeSliders.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(HomeSliderClick);
                    _gHomeSliders.ItemSelected += (sender, e) =>
                    {
                        // Storing the position in the provider lets a later rebuild restore the
                        // same slide; see the SetSelection check below.
                        _dp.CurrentSliderIndex = e.Position;
                
                        this.RunOnUiThread(() => {
                            foreach(var pagerItem in _pagerItems)
                            {
                                pagerItem.SetImageResource(Resource.Drawable.pager_not_selected_light);
                            }
                
                            // Assumes _pagerItems has one entry per slide; the array is replaced on
                            // the UI thread just before the adapter, so the indexes stay aligned.
                            _pagerItems[e.Position].SetImageResource(Resource.Drawable.pager_selected_light);
                        });                
                    };

                }

                // Built on the calling pool thread; the gallery only sees it when it is assigned
                // inside RunOnUiThread below.
                _slideAdapter = new HomeSliderAdapter(this, _dp.HomeSliderList);

                LinearLayout pager = this.FindViewById<LinearLayout>(Resource.Id.llPager);
                int c = _dp.HomeSliderList.Count;
                
                // One dot per slide, created here off the UI thread and only attached to the
                // layout, and given to the selection handler, inside RunOnUiThread.
                ImageView[] pagerItems = new ImageView[c];
                
                for(int i = 0; i < c; i++)
                {
                    pagerItems[i] = new ImageView(this);
                    pagerItems[i].SetImageResource(Resource.Drawable.pager_not_selected_light);
                    // Each dot is 20 by 20 pixels with 5 pixels of padding on the left and right;
                    // these are raw values, not density-scaled.
                    pagerItems[i].LayoutParameters = new ViewGroup.LayoutParams(20, 20);
                    pagerItems[i].SetScaleType(ImageView.ScaleType.CenterInside);
                    pagerItems[i].SetPadding(5,0,5,0);
                }

                this.RunOnUiThread(() => {
                    _pagerItems = pagerItems;

                    // Dots left from an earlier build are removed first, so the row holds exactly
                    // one dot per slide of this build.
                    if(pager.ChildCount > 0){ pager.RemoveAllViews(); }

                    foreach(var pagerItem in _pagerItems)
                    {
                        pager.AddView(pagerItem);
                    }

                    _gHomeSliders.SetFadingEdgeLength(0);
                    AndroidHelpers.LogDebug("Home", "Settings adapter");
                    _gHomeSliders.Adapter = _slideAdapter;
                    // Index 0 is skipped because a new adapter already starts there, and
                    // out-of-range values are ignored. With 5 slides, a saved index of 3 selects
                    // slide 3, while a saved 7 from a longer list leaves the gallery on slide 0.
                    if(_dp.CurrentSliderIndex > 0 && _dp.CurrentSliderIndex < _slideAdapter.Count)
                    {
                        _gHomeSliders.SetSelection(_dp.CurrentSliderIndex);
                    }

                    _gHomeSliders.Invalidate();
                });
            }
        }

        protected void HomeSliderClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AndroidHelpers.LogDebug("HomeslideClick", DateTime.Now.ToString("hh:mm:ss.fff tt"));
            // A null item at the clicked position ends the click; the only change left behind is
            // SearchMode set to Map.
            HomeSlider hs = _slideAdapter.GetHomeSlideItem(e.Position);
            // Map is the starting results mode; the branch below opens ResultsList only if
            // SearchMode holds something else by the time it runs.
            _dp.SearchMode = SearchResultsMode.Map;
            if (hs != null)
            {
                // ToUpper makes the type letter case-insensitive. An unlisted letter matches no
                // case, so the method goes on to the results screen with the previous SearchType.
                switch (hs.Type.ToUpper())
                {
                    case "X":
                        Intent i = new Intent(this, typeof(GeneralInfo));
                        i.PutExtra("slideId", hs.Id);
                        this.StartActivity(i);
                        return;
                    case "A":
                        _dp.SearchType = LocationSearchType.All;
                        break;
                    case "T":
                        // Towns are loaded before the lookup; if no town has the slide's TownId,
                        // SearchTown becomes null.
                        _dp.PopulateTowns();
                        _dp.SearchType = LocationSearchType.Town;
                        _dp.SearchTown = _dp.TownList.FirstOrDefault(t => t.Id == hs.TownId);
                        break;
                    case "R":
                        // Areas are handled the same way: they are loaded first, and SearchArea is
                        // null when no AreaId matches.
                        _dp.PopulateAreas();
                        _dp.SearchType = LocationSearchType.Area;
                        _dp.SearchArea = _dp.AreaList.FirstOrDefault(a => a.Id == hs.AreaId);
                        break;
                    case "H":
                        _dp.SearchType = LocationSearchType.MyLocation;
                        _dp.SearchMode = SearchResultsMode.Map;
                        break;
                    case "F":
                        _dp.SearchType = LocationSearchType.All;
                        break;
                    case "E":
                        // Events slides, like info slides, return here, leaving filters and search
                        // results as they were.
                        this.StartActivity(typeof(EventsScreen));
                        return;
                   
                }

                // Prepares a fresh search: filter subs are activated from the slide, and old
                // results and entities are cleared before the results activity starts.
                hs.SetFilterSubsActive();
                _dp.ClearSearchResults();
                
                Intent newIntent;

                if(_dp.SearchMode == SearchResultsMode.Map)
                {
                    newIntent = new Intent(this, typeof(ResultsMap));
                }
                else
                {
                    newIntent = new Intent(this, typeof(ResultsList));
                }

                _dp.ClearEntities();
                // The slide type is passed in its original case, not the upper-cased form used by
                // the switch.
                newIntent.PutExtra("hsType", hs.Type);
                this.StartActivity(newIntent);                
            }
        }
    }

    [Activity (Label ="GeneralInfo", Theme = "@android:style/Theme.NoTitleBar")]
    public class GeneralInfo : Activity
    {
        DataProvider _dp;
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }

            SetContentView (Resource.Layout.Info);

            _dp = DataProvider.GetInstance();
            // The list is populated again here because this activity looks up the slide by id on
            // its own, not through Home's adapter.
            _dp.PopulateHomeSliders();

            // The id comes from Home's click on an "X" slide. A missing or unknown id leaves hs
            // null, and then only the logo section below runs.
            string slideId = Intent.GetStringExtra("slideId");
            HomeSlider hs = _dp.HomeSliderList.FirstOrDefault(h => h.Id == slideId);

            if(hs != null)
            {
                ImageLoaderView ivInfoImage = FindViewById<ImageLoaderView>(Resource.Id.ivInfoImage);
                
                if (hs.AboutImageUrl != null)
                {
                    ivInfoImage.UpdateView(hs.AboutImageUrl);
                }

                // The top bar colour is placed between two constant fragments to form the page's
                // CSS.
                var css = Constants.webStyles + _dp.CurrentConfiguration.TopBarColour + Constants.webStylesEnd;

                string body = hs.AboutText;
                if(hs.ShowStats)
                {
                    // Image URLs are mapped to their cache file names so they can be matched
                    // against the names ImageManager already holds.
                    var thumbnailImages = Repository.Where<EntryImage>(ei => ei.FileType == "B").Select(ei => ImageManager.Instance.CachedName(ei.Url)).ToList();
                    var detailImages = Repository.Where<EntryImage>(ei => ei.FileType == "D").Select(ei => ImageManager.Instance.CachedName(ei.Url)).ToList();
                    var cachedImages = ImageManager.Instance.CachedImageNames;

                    int thumbnailCount = thumbnailImages.Count;
                    // Intersect yields distinct names, so a duplicate counts once in the cached
                    // figure but every time in the total. For example, thumbnails a, a, b with
                    // only a cached give 3 and 1.
                    int cachedThumbnailCount = thumbnailImages.Intersect(cachedImages).Count();

                    int detailCount = detailImages.Count;
                    int cachedDetailCount = detailImages.Intersect(cachedImages).Count();

                    // The last update date is shown as dd MMM yy, or "-" when LastUpdated has no
                    // value.
                    body += string.Format(Constants.appStatsHtmlFormatString, Repository.CountTable<Entry>(), Repository.CountTable<Area>(), Repository.CountTable<Town>(), thumbnailCount, cachedThumbnailCount, detailCount, cachedDetailCount, _dp.LastUpdated.HasValue ? _dp.LastUpdated.Value.ToString("dd MMM yy") : "-");
                 }

                var comb = string.Format (Constants.webTemplateFormatString, css, body);

                var wv = FindViewById<Android.Webkit.WebView>(Resource.Id.wvInfoWebview);
                wv.LoadDataWithBaseURL("fake://blah.com", comb, "text/html", "utf-8", "");
                wv.SetMinimumHeight(wv.ContentHeight);

                View vwTopbar = FindViewById(Resource.Id.vwTop);
                Android.Graphics.Drawables.LayerDrawable lTopbar = (Android.Graphics.Drawables.LayerDrawable)vwTopbar.Background;
                // Layer 0 of the top bar background is tinted with the configured bottom bar
                // colour; the "#" is added here, so the config value is read without one.
                lTopbar.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.BottomBarColour), Android.Graphics.PorterDuff.Mode.SrcIn);
                // Disposes only the managed wrappers; the view keeps its background.
                lTopbar.Dispose();
                vwTopbar.Dispose();

                Button btnMoreInfo = FindViewById<Button>(Resource.Id.btnMoreInfo);

                // The More Info button is shown, tinted with the button colour, only when the
                // slide has a URL; otherwise it is removed from the layout.
                if(!string.IsNullOrEmpty(hs.AboutUrl))
                {
                    Android.Graphics.Drawables.LayerDrawable btnMoreInfoBackground = (Android.Graphics.Drawables.LayerDrawable)btnMoreInfo.Background;
                    btnMoreInfoBackground.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), Android.Graphics.PorterDuff.Mode.SrcIn);

                    btnMoreInfo.Click += (object sender, EventArgs e) => {

                        string url = hs.AboutUrl;

                        if(url.ToLower().IndexOf("http://") == -1 && url.ToLower().IndexOf("https://") == -1)
                        {
                            url = "http://" + url;
                        }

                        var uri = Android.Net.Uri.Parse(url);
                        // ActionView hands the URL to whichever installed app handles it.
                        var intent = new Intent(Intent.ActionView);
                        intent.SetData(uri);
                        this.StartActivity(intent);
                    };
                }
                else
                {
                    btnMoreInfo.Visibility = Android.Views.ViewStates.Gone;
                }
            }

            // The logo section runs even when no slide matched the id.
            if(!string.IsNullOrEmpty(_dp.CurrentConfiguration.LogoUrl))
            {
                ImageView ivHomeAppIcon = FindViewById<ImageView>(Resource.Id.ivInfoHomeImage);
                // No callback is passed, so a logo that is not returned at once stays hidden;
                // Invisible still keeps its space in the layout.
                var homeAppLogoBitmap = ImageManager.Instance.GetImage(_dp.CurrentConfiguration.LogoUrl, null);
                if(homeAppLogoBitmap != null)
                {
                    ivHomeAppIcon.SetImageDrawable(homeAppLogoBitmap);
                }
                else
                {
                    ivHomeAppIcon.Visibility = Android.Views.ViewStates.Invisible;
                }
                ivHomeAppIcon.Dispose();
            }
        }

        public override void OnBackPressed ()
        {
            // ClearTop returns to the Home instance already in the task and finishes the
            // activities above it.
            Intent i = new Intent(this, typeof(Home));
            i.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(i);
        }

        protected override void OnDestroy()
        {
            System.GC.Collect();

            base.OnDestroy();
        }
    }
}
