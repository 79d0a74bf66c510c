/*
 * Lets the user pick how results are located and which category filters apply, storing every
 * choice on the shared DataProvider. OnCreate loads filters, sub-filters, areas and towns, keeps
 * only filters and sub-filters that at least one event uses, then wires the search-type buttons,
 * distance slider and area and town spinners. SearchTypeButtonClick sets the search type, and
 * SetSearchTypeOptions and SetSearchTypeText bring the controls and caption into line with it.
 * SetUpFilters builds one group per filter with a "Select all" row that toggles the whole group,
 * while single sub-filter rows are toggled through OnClick. Leaving by Go or Back clears the
 * provider's results and finishes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AroundMe
{
    /// <summary>
    /// NoHistory means the activity is not kept on the back stack once the user navigates away from
    /// it.
    /// </summary>
    [Activity(Label = "Search", Theme = "@android:style/Theme.NoTitleBar", NoHistory=true)]
    public class SearchEvents : Activity, SeekBar.IOnSeekBarChangeListener, View.IOnTouchListener, View.IOnClickListener
    {
        private DataProvider _dp;        
        
        private Button[] _btnsSearchType;
        private TextView _tvSearchType;

        // shared controls
        private SeekBar _sbDistance;

        // Area finding controls
        private LinearLayout _llAreaSelector;
        private Spinner _sAreaSelect;
        private Spinner _sTownSelect;
        private ArrayAdapter<Area> _adAreas;
        private ArrayAdapter<Town> _adTowns;

        private IList<Event_FilterSub> _evFSubs;
        private IList<FilterSub> _allFSubs;
        private IList<Filter> _allFilters;
        /// <summary>
        /// Sub-filters that appear in at least one event link, without duplicates; the filter rows
        /// and the select-all handler read this list.
        /// </summary>
        private IList<FilterSub> condensedFSubs;
        /// <summary>
        /// Filters that own at least one of the condensed sub-filters; positions in this list are
        /// stored as row tags.
        /// </summary>
        private IList<Filter> condensedFilters;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // lock phone if running on tablet / large device
             if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }
            // portrait only
            // set our layout to be the filter view
            SetContentView(Resource.Layout.FilterView);

            // The provider lists must be populated before the spinners and OnClick read AreaList,
            // TownList and FilterSubList.
            _dp = DataProvider.GetInstance();
            _dp.PopulateFilters();
            _dp.PopulateFilterSubs();
            _dp.PopulateAreas();
            _dp.PopulateTowns();

            _evFSubs = Repository.GetAll<Event_FilterSub>();
            _allFSubs = Repository.GetAll<FilterSub>();
            _allFilters = Repository.GetAll<Filter>();

            // Join yields a sub-filter once per matching event link, so one linked to three events
            // appears three times; Distinct reduces it to one.
            condensedFSubs = _allFSubs.Join(_evFSubs, x => x.Id, y => y.FilterSubId, (x, y) => x).ToList();
            condensedFSubs = condensedFSubs.Distinct().ToList();
            
            // Built from the condensed sub-filters, so a filter whose sub-filters no event uses is
            // left out.
            condensedFilters = _allFilters.Join(condensedFSubs, x => x.Id, y => y.FilterId, (x, y) => x).ToList();
            condensedFilters = condensedFilters.Distinct().ToList();

            setColors();

            // wire up the search types
            if (_btnsSearchType == null)
            {
                _btnsSearchType = new Button[]{
                   FindViewById<Button>(Resource.Id.btnSrchText),
                   FindViewById<Button>(Resource.Id.btnSrchArea),
                   FindViewById<Button>(Resource.Id.btnSrchTown),
                   FindViewById<Button>(Resource.Id.btnSrchPin),
                   FindViewById<Button>(Resource.Id.btnSrchAll)
                };

                // Every search-type button shares one handler, which tells them apart by view Id.
                foreach (Button b in _btnsSearchType)
                {
                    b.Click += SearchTypeButtonClick;
                }
            }

            var btnGo = FindViewById<Button>(Resource.Id.btnGo);
            btnGo.Click += (sender, e) => { GoToSearchResults(); };
            var btnRefresh = FindViewById<Button>(Resource.Id.btnRefresh);
            // Refresh resets the stored search, then finishes and restarts the activity with its
            // own intent so every control is rebuilt from the reset state.
            btnRefresh.Click += (sender, e) => { _dp.ResetSearch(); var i = Intent; Finish(); this.StartActivity(i); };

            _tvSearchType = FindViewById<TextView>(Resource.Id.tvSearchTypeDetail);
            _sbDistance = FindViewById<SeekBar>(Resource.Id.sbDistance);
            _sbDistance.SetOnSeekBarChangeListener(this);
            // The slider stores distance minus one, matching OnProgressChanged: a distance of 5
            // sets progress 4. Distances below 1 leave the layout's initial progress.
            if (_dp.SearchDistance >= 1)
            {
                _sbDistance.Progress = _dp.SearchDistance - 1;
            }

            _llAreaSelector = FindViewById<LinearLayout>(Resource.Id.llAreaSelectors);
            _sAreaSelect = FindViewById<Spinner>(Resource.Id.sAreaSelector);
            // The adapter shows each item's ToString in the SpinnerItem layout; positions follow
            // AreaList order.
            _adAreas = new ArrayAdapter<Area>(this, Resource.Layout.SpinnerItem);
            foreach (Area a in _dp.AreaList)
            {
                _adAreas.Add(a);
            }

            _sAreaSelect.Adapter = _adAreas;
            
            if (_dp.SearchArea != null)
            {
                // The stored area is matched by Name, not by reference, to find its position in
                // AreaList.
                int position = _dp.AreaList.IndexOf(_dp.AreaList.FirstOrDefault(a => a.Name == _dp.SearchArea.Name));
                _sAreaSelect.SetSelection(position);
            }

            // Spinners also report the initial selection after layout, so SearchArea can be
            // written without a user change.
            _sAreaSelect.ItemSelected += (sender, e) =>
            {
                _dp.SearchArea = _adAreas.GetItem(e.Position);
            };

            _sTownSelect = FindViewById<Spinner>(Resource.Id.sTownSelector);
            _adTowns = new ArrayAdapter<Town>(this, Resource.Layout.SpinnerItem);
            foreach (Town t in _dp.TownList)
            {
                _adTowns.Add(t);
            }
            _sTownSelect.Adapter = _adTowns;

            if (_dp.SearchTown != null)
            {
                int position = _dp.TownList.IndexOf(_dp.TownList.FirstOrDefault(t => t.Name == _dp.SearchTown.Name));
                _sTownSelect.SetSelection(position);
            }

            _sTownSelect.ItemSelected += (sender, e) =>
            {
                _dp.SearchTown = _adTowns.GetItem(e.Position);
            };

            // Controls are first set for the stored search type, then the filter list is built.
            SetSearchTypeOptions();    
            SetUpFilters();
        }

        /// <summary>
        /// Disposes the managed wrappers of the views and adapters held in fields before the base
        /// teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            // brilliant idea: http://forums.xamarin.com/discussion/16365/blundering-through-with-google-map
            foreach (Button b in _btnsSearchType) b.Dispose();

            _tvSearchType.Dispose();
            _sbDistance.Dispose();
            _llAreaSelector.Dispose();
            _sAreaSelect.Dispose();
            _sTownSelect.Dispose();
            _adAreas.Dispose();
            _adTowns.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Back does the same as Go and does not call the base implementation; finishing is left to
        /// GoToSearchResults.
        /// </summary>
        public override void OnBackPressed()
        {
            GoToSearchResults();
        }
        
        protected void GoToSearchResults()
        {
            _dp.ClearSearchResults();
            this.Finish();
        }

        /// <summary>
        /// Rebuilds the filter list: for each condensed filter, a parent view with its name and a
        /// sub-list holding a "Select all" row followed by one row per condensed sub-filter of that
        /// filter.
        /// </summary>
        protected void SetUpFilters()
        {
            // get the holder for our main list items
            LinearLayout llFilters = FindViewById<LinearLayout>(Resource.Id.llFilters);
            // Clearing first lets the select-all handler call this method again without
            // duplicating groups.
            llFilters.RemoveAllViews();

            foreach (Filter f in condensedFilters)
            {
                View vwF = View.Inflate(this, Resource.Layout.SearchFilter_Item_Parent, null);
                TextView tvFilterTitle = vwF.FindViewById<TextView>(Resource.Id.txtFilterName);
                tvFilterTitle.Text = f.Name;
                // Disposing the C# wrapper after use leaves the Java view in place in the layout;
                // the same holds for the other Dispose calls in this loop.
                tvFilterTitle.Dispose();
                LinearLayout llSubList = vwF.FindViewById<LinearLayout>(Resource.Id.filterSubList);
                // so for each filter subitem we add a view
                // add the select all view first

                View vwSF = View.Inflate(this, Resource.Layout.SearchFilter_Item, null);

                TextView tvSubFilterTitle = vwSF.FindViewById<TextView>(Resource.Id.tvFilterItemTitle);
                tvSubFilterTitle.Text = "Select all";

                View llClick = vwSF.FindViewById<View>(Resource.Id.llSFI);
                // The tag holds the filter's position in condensedFilters as a string; the handler
                // parses it back and uses it as the index.
                llClick.Tag = condensedFilters.IndexOf(f).ToString(); // just using the parent object - we'll get the children out later
                llClick.Click += delegate (object sender, EventArgs e)
                {
                    int itemIndex = 0;
                                 
                    // A tag that does not parse as an integer makes the click do nothing.
                    if (int.TryParse((string)((View)sender).Tag, out itemIndex))
                    {
                        if (condensedFilters[itemIndex].Active)
                        {
                            condensedFilters[itemIndex].Active = false;
                        }
                        else
                        {
                            condensedFilters[itemIndex].Active = true;
                        }
                        // The filter's new state is saved, then copied to and saved on each of its
                        // condensed sub-filters, so one toggle selects or clears the whole group.
                        condensedFilters[itemIndex].Save();
                        foreach (FilterSub fs in condensedFSubs.Where(c => c.FilterId == condensedFilters[itemIndex].Id))
                        {
                            fs.Active = condensedFilters[itemIndex].Active;
                            fs.Save();
                        }
                        // PopulateFilterSubs refreshes the provider list that OnClick searches,
                        // and the rebuild redraws every tick from the saved flags.
                        _dp.PopulateFilterSubs();
                        this.SetUpFilters();
                    }
                };

                ImageView ivFTick = vwSF.FindViewById<ImageView>(Resource.Id.ivFilterSelect);

                // The select-all tick mirrors the filter's own Active flag, not the states of its
                // sub-filters.
                if (f.Active)
                {
                    ivFTick.Visibility = ViewStates.Visible;
                }
                else
                {
                    ivFTick.Visibility = ViewStates.Invisible;
                }

                llSubList.AddView(vwSF);
                vwSF.Dispose();


                foreach (FilterSub fs in condensedFSubs.Where(c => c.FilterId == f.Id))
                {
                    View vwSFS = View.Inflate(this, Resource.Layout.SearchFilter_Item, null);
                    TextView tvSubFilterS = vwSFS.FindViewById<TextView>(Resource.Id.tvFilterItemTitle);
                    tvSubFilterS.Text = fs.Name;

                    ImageView ivSubFilterS = vwSFS.FindViewById<ImageView>(Resource.Id.ivFilterImage);

                    // An icon is set only when the sub-filter has a blob URL; otherwise the
                    // layout's image stays.
                    if (!string.IsNullOrEmpty(fs.BlobUrl))
                    {
                        ivSubFilterS.SetImageDrawable(ImageManager.Instance.GetImage(fs.BlobUrl));
                    }

                    View ll = vwSFS.FindViewById<View>(Resource.Id.llSFI);
                    // OnClick reads this Id back to find the sub-filter in the provider's
                    // FilterSubList.
                    ll.Tag = fs.Id; // just using the parent object - we'll get the children out later
                    // The activity itself is the click listener for sub-filter rows, unlike the
                    // select-all row's delegate.
                    ll.SetOnClickListener(this);

                    ImageView ivFS = vwSFS.FindViewById<ImageView>(Resource.Id.ivFilterSelect);

                    if (fs.Active)
                    {
                        ivFS.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        ivFS.Visibility = ViewStates.Invisible;
                    }

                    llSubList.AddView(vwSFS);
                    vwSFS.Dispose();
                    tvSubFilterS.Dispose();
                    ivSubFilterS.Dispose();
                    ll.Dispose();
                    ivFS.Dispose();
                }
                llFilters.AddView(vwF);
                vwF.Dispose();
            }
        }

        /// <summary>
        /// Highlights the pressed search-type button, maps its view Id to a search type, then
        /// updates the controls and caption.
        /// </summary>
        protected void SearchTypeButtonClick(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            // just toggle the search buttons

            RunOnUiThread(() =>
            {
                foreach (var btn in _btnsSearchType)
                {
                    // Clearing every button's filter first leaves only the pressed button tinted;
                    // Multiply darkens it with the translucent grey colour resource.
                    btn.Background.SetColorFilter(null);
                    btn.Invalidate();
                }
                b.Background.SetColorFilter(Resources.GetColor(Resource.Color.translucentgrey), PorterDuff.Mode.Multiply);
                b.Invalidate();
            });


            // An Id not listed leaves SearchType unchanged. For example btnSrchPin sets Pin, which
            // enables the slider and hides the area and town selectors.
            switch (b.Id)
            {
                case (Resource.Id.btnSrchText):
                    _dp.SearchType = LocationSearchType.MyLocation;
                    break;
                case (Resource.Id.btnSrchArea):
                    _dp.SearchType = LocationSearchType.Area; ;
                    break;
                case (Resource.Id.btnSrchTown):
                    _dp.SearchType = LocationSearchType.Town;
                    break;
                case (Resource.Id.btnSrchPin):
                    _dp.SearchType = LocationSearchType.Pin;
                    break;
                case (Resource.Id.btnSrchAll):
                    _dp.SearchType = LocationSearchType.All;
                    break;
            }

            SetSearchTypeOptions();
            SetSearchTypeText();
        }

        /// <summary>
        /// The distance slider is disabled for All and Area and enabled for every other type. Area
        /// and Town show the selector container with only their own spinner; other types hide the
        /// whole container and leave the inner spinners as they were.
        /// </summary>
        protected void SetSearchTypeOptions()
        {
            switch (_dp.SearchType)
            {
                case (LocationSearchType.All):
                    _sbDistance.Enabled = false;
                    break;
                case (LocationSearchType.Area):
                    _sbDistance.Enabled = false;
                    break;
                default:
                    _sbDistance.Enabled = true;
                    break;
            }


            switch (_dp.SearchType)
            {
                case LocationSearchType.Area:
                    _llAreaSelector.Visibility = ViewStates.Visible;
                    _sAreaSelect.Visibility = ViewStates.Visible;
                    _sTownSelect.Visibility = ViewStates.Gone;
                    break;

                case LocationSearchType.Town:
                    _llAreaSelector.Visibility = ViewStates.Visible;
                    _sAreaSelect.Visibility = ViewStates.Gone;
                    _sTownSelect.Visibility = ViewStates.Visible;
                    break;

                default:
                    _llAreaSelector.Visibility = ViewStates.Gone;
                    break;
            }

            SetSearchTypeText();
        }

        /// <summary>
        /// All and Area get fixed captions; every other type formats the distance into the SrchText
        /// resource, so a distance of 5 fills its first placeholder with 5.
        /// </summary>
        protected void SetSearchTypeText()
        {
            switch (_dp.SearchType)
            {
                case (LocationSearchType.All):
                    _tvSearchType.Text = this.Resources.GetString(Resource.String.SrchAll);
                    break;
                case (LocationSearchType.Area):
                    _tvSearchType.Text = Resources.GetString(Resource.String.SrchArea);
                    break;
                default:
                    _tvSearchType.Text = String.Format(Resources.GetString(Resource.String.SrchText), _dp.SearchDistance);
                    break;
            }

        }

        /// <summary>
        /// Tints layer 0 of the top bar and of the Go and Refresh backgrounds with SrcIn, using
        /// configured colours given without "#"; each background must be a LayerDrawable or the
        /// cast throws.
        /// </summary>
        protected void setColors()
        {
            //topBar
            RelativeLayout rlHeader = FindViewById<RelativeLayout>(Resource.Id.topBar);
            LayerDrawable backgroundB = (LayerDrawable)rlHeader.Background;
            Drawable backgroundR = backgroundB.GetDrawable(0);
            backgroundR.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);

            rlHeader.Invalidate();
            backgroundB.Dispose();
            rlHeader.Dispose();

            Button[] btns = new Button[] { FindViewById<Button>(Resource.Id.btnGo), FindViewById<Button>(Resource.Id.btnRefresh) };

            foreach (var b in btns)
            {
                LayerDrawable background = (LayerDrawable)b.Background;
                Drawable buttonRoundrect = background.GetDrawable(0);
                buttonRoundrect.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                b.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
                b.Dispose();
            }

            TextView lblWhere = FindViewById<TextView>(Resource.Id.lblWhere);
            lblWhere.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
            lblWhere.Dispose();
        }

        /// <summary>
        /// Only user moves update the distance, so setting Progress in OnCreate does not write
        /// back. Progress 0 maps to distance 1, so the slider never yields 0.
        /// </summary>
        void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            if (fromUser)
            {
                _dp.SearchDistance = progress + 1;
                SetSearchTypeText();
            }
        }

        void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
        {

        }

        void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
        {
        }

        /// <summary>
        /// Returns true for every touch whatever the search type, so a view using this listener
        /// treats each touch as consumed.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (_dp.SearchType)
            {
                case LocationSearchType.Area:
                    break;

                case LocationSearchType.Town:
                    break;
            }
            return true;
        }


        /// <summary>
        /// Toggles one sub-filter. The clicked view is the row tagged with the sub-filter Id in
        /// SetUpFilters; an Id not found in FilterSubList does nothing.
        /// </summary>
        public void OnClick(View v)
        {
            var ll = v;

            string itemId = (string)ll.Tag;

            FilterSub myFSub = _dp.FilterSubList.FirstOrDefault(fs => fs.Id == itemId);

            if (myFSub != null)
            {
               myFSub.Active = !myFSub.Active;
               myFSub.Save();

               // The tick is looked up inside the clicked row, so only this row changes; the
               // group's select-all tick and filter flag are not recomputed.
               ImageView ivFS = ll.FindViewById<ImageView>(Resource.Id.ivFilterSelect);

               if (myFSub.Active)
               {
                   ivFS.Visibility = ViewStates.Visible;
               }
               else
               {
                   ivFS.Visibility = ViewStates.Invisible;
               }
               ll.Invalidate();
               ll.Dispose();
            }
        }
    }

    /// <summary>
    /// One section of an event's detail text; EventsDetail concatenates an event's Details into its
    /// HTML page and omits the heading when SectionName is empty.
    /// </summary>
    public class EventDetail : IEntity
    {
        [SQLite.PrimaryKey]
        public string Id { get; set; }
        public string EventId { get; set; }
        public string Priority { get; set; }
        public string SectionId { get; set; }
        public string SectionName { get; set; }
        public string SectionDetail { get; set; }
    }
}
