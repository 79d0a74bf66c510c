/*
 * Runs the search settings screen: the user picks how results are located (my location, area,
 * town, pin or the whole database), a distance, and which filters and sub-filters are active.
 * Every choice is written straight into the shared DataProvider instance, which OnCreate fills
 * with filters, sub-filters, areas and towns before any control reads them. Search-type buttons
 * set the type, then SetSearchTypeOptions and SetSearchTypeText bring the enabled and visible
 * controls and the description in line with it. Filter rows are rebuilt from DataProvider lists,
 * and each toggle saves the changed items. Confirm and back clear the stored results and close the
 * screen; cancel resets the search and reopens the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using Java.Lang;

using AroundMe.Classes;

namespace AroundMe
{
    [Activity(Label = "Search", Theme = "@android:style/Theme.NoTitleBar", NoHistory = true)]            
    public class Search : Activity, SeekBar.IOnSeekBarChangeListener, View.IOnTouchListener, View.IOnClickListener
    {
        DataProvider _dp;
        Button[] _btnsSearchType;
        TextView _tvSearchType;
        SeekBar _sbDistance;

        LinearLayout _llAreaSelector;
        Spinner _sAreaSelect;
        Spinner _sTownSelect;
        ArrayAdapter<Area> _adAreas;
        ArrayAdapter<Town> _adTowns;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Portrait is forced only on KitKat and later; older versions keep the default
            // orientation.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }

            SetContentView(Resource.Layout.Search);
            
            _dp = DataProvider.GetInstance();

            // These lists must be loaded before the spinner adapters and SetUpFilters read
            // AreaList, TownList, FilterList and FilterSubList further down.
            _dp.PopulateFilters();
            _dp.PopulateFilterSubs();
            _dp.PopulateAreas();
            _dp.PopulateTowns();

            setColors();

            if (_btnsSearchType == null)
            {
                // Each of the five buttons is routed to SearchTypeButtonClick, which tells them
                // apart by view Id, so the order of the array does not matter.
                _btnsSearchType = new Button[] {
                    (Button)FindViewById(Resource.Id.buttonSearchTypeMyLocation), 
                    (Button)FindViewById(Resource.Id.buttonSearchTypeArea), 
                    (Button)FindViewById(Resource.Id.buttonSearchTypeTown),
                    (Button)FindViewById(Resource.Id.buttonSearchTypePin),
                    (Button)FindViewById(Resource.Id.buttonSearchTypeEntireDatabase)
                };
                foreach (Button button in _btnsSearchType)
                {
                    button.Click += new EventHandler(SearchTypeButtonClick);
                }
            }

            var btnConfirm = (Button)FindViewById(Resource.Id.buttonConfirmSearchType);
            btnConfirm.Click += (sender, e) => { GoToSearchResults(); };

            var btnCancel = FindViewById<Button>(Resource.Id.buttonFilterCancel);
            btnCancel.Click += (object sender, EventArgs e) =>
            {
                // The search settings are reset first, then the screen is finished and started
                // again with its own Intent, so every control is rebuilt from the reset state.
                _dp.ResetSearch();
                Intent intent = Intent;
                this.Finish();
                this.StartActivity(intent);
            };


            _tvSearchType = (TextView)FindViewById(Resource.Id.textSearchTypeMain); 
            _sbDistance = (SeekBar)FindViewById(Resource.Id.seekBarSearchDistance);
            _sbDistance.SetOnSeekBarChangeListener(this);
            // The seek bar is zero-based and the distance starts at 1: a stored distance of 5 sets
            // progress 4. A distance below 1 leaves the bar at its layout default.
            if (_dp.SearchDistance >= 1)
            {
                _sbDistance.Progress = _dp.SearchDistance - 1;
            }
            _llAreaSelector = (LinearLayout)FindViewById(Resource.Id.linearlayoutAreaSelector);
            _sAreaSelect = (Spinner)FindViewById(Resource.Id.spinnerAreaSelect);
            _adAreas = new ArrayAdapter<Area>(this, Resource.Layout.SpinnerItem);
            foreach (var area in _dp.AreaList)
            {
                _adAreas.Add(area);
            }
            _sAreaSelect.Adapter = _adAreas;
            if (_dp.SearchArea != null)
            {
                // The stored area is matched against the list by Name rather than by reference,
                // and its index selects the matching spinner row.
                int index = _dp.AreaList.IndexOf(_dp.AreaList.FirstOrDefault(a => a.Name == _dp.SearchArea.Name));
                _sAreaSelect.SetSelection(index);
            }
            _sAreaSelect.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
            {
                // Adapter rows were added in AreaList order, so the selected position maps
                // straight to the Area that becomes SearchArea.
                _dp.SearchArea = _adAreas.GetItem(e.Position);
            };

            _sTownSelect = (Spinner)FindViewById(Resource.Id.spinnerTownSelect);
            _adTowns = new ArrayAdapter<Town>(this, Resource.Layout.SpinnerItem);
            foreach (var town in _dp.TownList)
            {
                _adTowns.Add(town);
            }
            _sTownSelect.Adapter = _adTowns;
            if (_dp.SearchTown != null)
            {
                // Same Name-based lookup as for areas, applied to the stored town.
                int index = _dp.TownList.IndexOf(_dp.TownList.FirstOrDefault(t => t.Name == _dp.SearchTown.Name));
                _sTownSelect.SetSelection(index);
            }
            _sTownSelect.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
            {
                _dp.SearchTown = _adTowns.GetItem(e.Position);
            };

            // Applies the saved search type to the controls, then builds the filter list.
            SetSearchTypeOptions();
            SetUpFilters();
        }

        protected override void OnDestroy()
        {
            // Releases the C# wrappers of the views and adapters kept in fields before the base
            // teardown.
            foreach (var button in _btnsSearchType)
            {
                button.Dispose();
            }
            _tvSearchType.Dispose();
            _sbDistance.Dispose();
            _llAreaSelector.Dispose();
            _sAreaSelect.Dispose();
            _sTownSelect.Dispose();
            _adAreas.Dispose();
            _adTowns.Dispose();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Back behaves like confirm, so the chosen settings are kept rather than discarded.
            GoToSearchResults();
        }

        protected void GoToSearchResults()
        {
            // Drops the results DataProvider currently holds and closes this screen.
            _dp.ClearSearchResults();
            this.Finish();            
        }

        protected void SetUpFilters()
        {
            // The list is cleared and rebuilt from scratch on every call, so repeated calls never
            // duplicate rows.
            var ll = (LinearLayout)this.FindViewById(Resource.Id.linearLayoutFilterList);
            ll.RemoveAllViews();

            foreach (Filter filter in _dp.FilterList)
            {
                var fView = View.Inflate(this, Resource.Layout.FilterListItem, null);
                var label = (TextView)fView.FindViewById(Resource.Id.textViewFilterName);
                label.Text = filter.Name;
                label.Dispose();

                var llFilterItems = (LinearLayout)fView.FindViewById(Resource.Id.linearLayoutFilterItems);
                var flistAllView = View.Inflate(this, Resource.Layout.FilterListSubItem, null);
                var flistAllName = (TextView)flistAllView.FindViewById(Resource.Id.textViewFilterSubItemName);
                flistAllName.Text = "Select all";
                var flistAllContainer = flistAllView.FindViewById(Resource.Id.linearLayoutFilterSubItem);
                // The filter's list index is stored as a string in Tag; the click handler parses
                // it back to find the filter.
                flistAllContainer.Tag = _dp.FilterList.IndexOf(filter).ToString();


                var flistTick = flistAllView.FindViewById<ImageView>(Resource.Id.imageViewFilterTick);
                // The Select all tick reflects the filter's own Active flag, not the state of its
                // sub-filters.
                if (filter.Active)
                {
                    flistTick.Visibility = ViewStates.Visible;
                }
                else
                {
                    flistTick.Visibility = ViewStates.Invisible;
                }

                // Toggles the whole filter, saves it, then copies the new state onto every
                // sub-filter and saves each one. For example, an inactive filter with two
                // sub-filters, one of them active, becomes active together with both sub-filters.
                // The sub-filter list is reloaded and the whole view rebuilt so every tick
                // matches.
                flistAllContainer.Click += (object sender, EventArgs e) =>
                {
                    int filterIndex;
                    if (int.TryParse((string)((View)sender).Tag, out filterIndex))
                    {
                        if (_dp.FilterList[filterIndex].Active)
                        {
                            _dp.FilterList[filterIndex].Active = false;
                        }
                        else
                        {
                            _dp.FilterList[filterIndex].Active = true;
                        }
                        _dp.FilterList[filterIndex].Save();
                        foreach (var filtersub in _dp.FilterList[filterIndex].FilterSubs)
                        {
                            filtersub.Active = _dp.FilterList[filterIndex].Active;
                            filtersub.Save();
                        }
                        // Reloads FilterSubList, which OnClick searches by Id, so it sees the
                        // newly saved states.
                        _dp.PopulateFilterSubs();
                        SetUpFilters();
                    }
                };

                llFilterItems.AddView(flistAllView);
                // Dispose releases only the C# wrapper; the parent layout still holds the Java
                // view.
                flistAllView.Dispose();

                foreach (var filterSub in filter.FilterSubs)
                {

                    var flistView = View.Inflate(this, Resource.Layout.FilterListSubItem, null);
                    var flistName = (TextView)flistView.FindViewById(Resource.Id.textViewFilterSubItemName);
                    flistName.Text = filterSub.Name;

                    var flistImage = (ImageView)flistView.FindViewById(Resource.Id.imageViewFilterSubItemIcon);
                    // An icon is loaded only when the sub-filter has a BlobUrl; otherwise the
                    // layout's default image stays.
                    if (!string.IsNullOrEmpty(filterSub.BlobUrl))
                    {
                        flistImage.SetImageDrawable(ImageManager.Instance.GetImage(filterSub.BlobUrl, null));
                    }

                    var flistContainer = flistView.FindViewById(Resource.Id.linearLayoutFilterSubItem);
                    // The sub-filter Id in Tag is how OnClick finds the FilterSub, and this
                    // activity handles the click.
                    flistContainer.Tag = filterSub.Id;
                    flistContainer.SetOnClickListener(this);

                    var itemTick = flistView.FindViewById<ImageView>(Resource.Id.imageViewFilterTick);
                    if (filterSub.Active)
                    {
                        itemTick.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        itemTick.Visibility = ViewStates.Invisible;
                    }

                    llFilterItems.AddView(flistView);
                    flistView.Dispose();
                    flistName.Dispose();
                    flistImage.Dispose();
                    flistContainer.Dispose();
                    itemTick.Dispose();

                }
                ll.AddView(fView);
                fView.Dispose();
            }
        }

        protected void SearchTypeButtonClick(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // Highlighting runs on the UI thread: the tint is cleared from all five buttons, then
            // only the tapped one is tinted orange with Multiply.
            RunOnUiThread(() =>
            {
                foreach (Button b in _btnsSearchType)
                {
                    b.Background.SetColorFilter(null);
                    b.Invalidate();
                }
                button.Background.SetColorFilter(Resources.GetColor(Resource.Drawable.orange), PorterDuff.Mode.Multiply);
                button.Invalidate();
            });
            // An Id that matches no case leaves SearchType unchanged.
            switch (button.Id)
            {
                case Resource.Id.buttonSearchTypeMyLocation:
                    _dp.SearchType = LocationSearchType.MyLocation;
                    break;
                case Resource.Id.buttonSearchTypeArea:
                    _dp.SearchType = LocationSearchType.Area;
                    break;
                case Resource.Id.buttonSearchTypeTown:
                    _dp.SearchType = LocationSearchType.Town;
                    break;
                case Resource.Id.buttonSearchTypePin:
                    _dp.SearchType = LocationSearchType.Pin;
                    break;
                case Resource.Id.buttonSearchTypeEntireDatabase:
                    _dp.SearchType = LocationSearchType.All;
                    break;
                default:
                    break;
            }
            // SetSearchTypeOptions already refreshes the description text, so the text is set
            // twice here.
            SetSearchTypeOptions();
            SetSearchTypeText();
        }

        protected void SetSearchTypeOptions()
        {
            // Distance applies to every type except All and Area, so the seek bar is disabled only
            // for those two.
            switch (_dp.SearchType)
            {
                case LocationSearchType.All:
                    _sbDistance.Enabled = false;
                    break;

                case LocationSearchType.Area:
                    _sbDistance.Enabled = false;
                    break;

                default:
                    _sbDistance.Enabled = true;
                    break;
            }

            // The selector row is shown only for Area or Town, with just the matching spinner
            // visible; any other type hides the whole row.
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

        protected void SetSearchTypeText()
        {
            switch (_dp.SearchType)
            {
                case LocationSearchType.All:
                    _tvSearchType.Text = Resources.GetString(Resource.String.Search_Type_Desc_Database);
                    break;

                case LocationSearchType.Area:
                    _tvSearchType.Text = Resources.GetString(Resource.String.Search_Type_Desc_Area);
                    break;
                default:
                    // The distance is formatted into the description: a distance of 3 fills the
                    // placeholder with 3.
                    _tvSearchType.Text = string.Format(Resources.GetString(Resource.String.Search_Type_Desc), _dp.SearchDistance);
                    break;
            }
        }

        protected void setColors()
        {
            var topBar = (RelativeLayout)FindViewById(Resource.Id.relativeLayoutSearchHead);
            LayerDrawable topBarD = (LayerDrawable)topBar.Background;
            // The configuration stores colours as hex without the leading '#', so it is prefixed
            // before parsing. SrcIn recolours the first background layer while keeping its shape.
            topBarD.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
            topBar.Invalidate();
            topBarD.Dispose();
            topBar.Dispose();

            var btns = new Button[] { FindViewById<Button>(Resource.Id.buttonConfirmSearchType), FindViewById<Button>(Resource.Id.buttonFilterCancel) };
            // Tints the confirm and cancel buttons the same way and gives them the top bar text
            // colour.
            foreach (var btn in btns)
            {
                LayerDrawable buttonD = (LayerDrawable)btn.Background;
                buttonD.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                btn.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
                btn.Dispose();
            }

            var title = FindViewById<TextView>(Resource.Id.textViewSearchHeadTitle);
            title.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
            title.Dispose();
        }

        // SeekBar.IOnSeekBarChangeListener
        void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            // Only changes made by the user update the distance, so setting Progress in OnCreate
            // does not write it back. Progress 0 stores distance 1.
            if (fromUser)
            {
                _dp.SearchDistance = progress + 1;
                SetSearchTypeText();
            }
        }

        // SeekBar.IOnSeekBarChangeListener
        void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar) { }

        // SeekBar.IOnSeekBarChangeListener
        void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar) { }         
        
        // View.IOnTouchListener
        public bool OnTouch(View v, MotionEvent e)
        {
            // None of the cases changes anything; the method returns true, reporting the touch as
            // handled, whatever the search type.
            switch (_dp.SearchType)
            { 
                case LocationSearchType.Area:
                    break;

                case LocationSearchType.Town:
                    break;
            }
            return true;
        }

        public void OnClick(View v)
        {
            View fv = v;
            // Tag holds the sub-filter Id set in SetUpFilters. If no sub-filter in FilterSubList
            // has that Id, the tap does nothing.
            string itemId = (string)fv.Tag;
            var filterSub = _dp.FilterSubList.FirstOrDefault(fs => fs.Id == itemId);
            if ( filterSub != null )
            {
                // Only this sub-filter is toggled and saved, and its tick is updated in place
                // without rebuilding the list. The parent filter's Active flag is left as it is.
                filterSub.Active = !filterSub.Active;
                filterSub.Save();
                var tick = fv.FindViewById<ImageView>(Resource.Id.imageViewFilterTick);
                if (filterSub.Active)
                {
                    tick.Visibility = ViewStates.Visible;
                }
                else
                {
                    tick.Visibility = ViewStates.Invisible;
                }
                fv.Invalidate();
                fv.Dispose();
            }
        }
    }

    /// <summary>
    /// Binds a list of sub-filters to rows built from the FilterListSubItem layout, showing each
    /// sub-filter's name. Items are read by position, and GetItemId returns the position itself.
    /// </summary>
    public class FilterListAdapter : BaseAdapter<FilterSub>
    {
        Android.App.Activity context;
        public IList<FilterSub> FilterSubs;

        public FilterListAdapter(Android.App.Activity context, IList<FilterSub> filterSubs)
        {
            this.context = context;
            this.FilterSubs = filterSubs;
        }

        public override int Count
        {
            get { return FilterSubs.Count; }
        }

        public override FilterSub this[int position]
        {
            get { return FilterSubs[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = FilterSubs[position];
            var view = convertView;
            // A recycled row is reused only when it is a LinearLayout. Otherwise a new row is
            // inflated against the parent for its layout parameters without being attached to it.
            if (convertView == null || !(convertView is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.FilterListSubItem, parent, false);
            }

            var imageItem = view.FindViewById(Resource.Id.imageViewFilterSubItemIcon) as ImageView;
            var txtName = view.FindViewById(Resource.Id.textViewFilterSubItemName) as TextView;

            txtName.SetText(item.Name, TextView.BufferType.Normal);

            return view;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
