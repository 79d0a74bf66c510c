/*
 * Shows the event dates that start inside a window, beginning at a chosen date and spanning 1 to
 * 14 days, in a list, optionally cut down to favourite entries. OnCreate loads entries and filter
 * subs through the shared DataProvider, marks every filter sub active, colours the bars and
 * buttons from the current configuration and wires the handlers. OnResume reloads the search
 * results and event dates, then builds the adapter the first time or refreshes it later. The date
 * picker, range spinner and favourites toggle each change the window or the flag, pass through
 * UpdateFavouritesList and hand the new _datesList to the adapter. The venues button passes the
 * entries behind the shown rows to the events map screen through the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AroundMe
{
    [Activity(Label = "EventsScreen")]
    public class EventsScreen : Activity
    {
        /// <summary>
        /// Shared singleton: SearchType, ShowFavouritesOnly, SearchMode and
        /// LocationSearchResultList are set on it here, so they stay in place after this activity
        /// hands off to another.
        /// </summary>
        private DataProvider _dp;

        private ListView _lvEvents;
        /// <summary>
        /// Rows now shown; the click handler indexes it by row position, so each change to it is
        /// followed by an adapter refresh with the same list.
        /// </summary>
        IList<EventDates> _datesList;
        DateTime _searchDate;
        /// <summary>
        /// Length of the window in days, always spinner position + 1, so 1 to 14.
        /// </summary>
        int _dayRange;

        private EventsAdapter _evAdapter;

        /// <summary>
        /// Passed to ShowDialog and matched in OnCreateDialog to build the date picker.
        /// </summary>
        private const int DATE_DIALOG_ID = 0;
        private Button _btnDate;
        private Spinner _spRange;

        private Button[] _switchButtons;

        private ImageButton _btnFavourites;
        /// <summary>
        /// Guards the PopulateSearchResults call in OnResume.
        /// </summary>
        private Object _resultLocker = new Object();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            //Lock screen orientation for 4.4 upwards
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // Hide the WindowTitle - has to appear before the 'Create and set' events view
            this.RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.EventsScreen);

            // Search type is set to All before entries and filter subs are loaded, and
            // FilterSubList must be filled before the loop below reads it.
            _dp = DataProvider.GetInstance();
            _dp.SearchType = LocationSearchType.All;

            _dp.PopulateEntries();
            _dp.PopulateFilterSubs();  

            // Each filter sub is switched on and saved each time this screen is created.
            foreach (FilterSub fs in _dp.FilterSubList)
            {
                fs.Active = true;
                fs.Save();
            }

            // The colouring and button setup look up views, so they must run after SetContentView.
            setColors();

            SetSwitchButtons();

            _lvEvents = FindViewById<ListView>(Resource.Id.eventsList);

            _btnDate = this.FindViewById<Button>(Resource.Id.btnDate);
            _spRange = FindViewById<Spinner>(Resource.Id.ddWithin);

            var items = new int[14];

            // Fills the spinner values 1 to 14; i runs 1..14 and is stored at i-1.
            for (int i = 1; i < (14+1); i++)
            {
                items[i-1] = i;
            }

            var adapterRange = new ArrayAdapter<int>(this, Android.Resource.Layout.SimpleSpinnerItem, items); 
            _spRange.Adapter = adapterRange;
            // Position 13 holds 14, so the default window is 14 days (13 + 1).
            _spRange.SetSelection(13);
            _dayRange = _spRange.SelectedItemPosition + 1;

            // The window starts at the current moment, time of day included, until a date is
            // picked.
            _searchDate = DateTime.Now;
            _btnDate.Text = "Select";

            // Example: picking position 6 gives a 7-day range, so rows run from _searchDate to
            // _searchDate plus 7 days, both bounds inclusive.
            _spRange.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    _dayRange = _spRange.SelectedItemPosition + 1;

                    _datesList = _dp.EventDateList.Where(ed => ed.EventStart >= _searchDate && ed.EventStart <= _searchDate.AddDays(_dayRange)).ToList();
                    // In favourites mode this narrows the list just built; otherwise it
                    // repopulates the dates and rebuilds the list with the same window.
                    UpdateFavouritesList();
                    _evAdapter.Refresh(_datesList);
                };

            _btnDate.Click += delegate
            {
                this.ShowDialog(DATE_DIALOG_ID);
            };

            //clicks
            _lvEvents.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                {

                    
                    // Row position maps straight onto _datesList, which is why it has to match the
                    // adapter's data.
                    string eventId = _datesList[e.Position].Event.Id;
                    string dateId = _datesList[e.Position].Id;

                    // The detail screen opens only when the event has an id, and it gets both the
                    // event id and the date id.
                    if (eventId != null)
                    {
                        var intent = new Intent(this, typeof(EventsDetail));
                        intent.PutExtra("EventId", eventId);
                        intent.PutExtra("EventDate", dateId);
                        this.StartActivity(intent);

                    }

                };
        }

        protected override void OnResume()
        {
            base.OnResume();

            lock (_resultLocker)
            {
                // Search results are refreshed under the lock before event dates are built from
                // them.
                _dp.PopulateSearchResults(true);
            }

            _dp.PopulateEventDatesArrayBySearch();

            _datesList = _dp.EventDateList.Where(ed => ed.EventStart >= _searchDate && ed.EventStart <= _searchDate.AddDays(_dayRange)).ToList();

            setFavouriteButton();
            UpdateFavouritesList();

            // The first resume creates the adapter; later resumes reuse it and only swap its data.
            if (_evAdapter != null)
            {
                _evAdapter.Refresh(_datesList);
            }
            else
            {
                _evAdapter = new EventsAdapter(this, _datesList);
                _lvEvents.Adapter = _evAdapter;
            }
        }

        protected override Dialog OnCreateDialog(int id)
        {
            switch (id)
            {
                case DATE_DIALOG_ID:
                    {
                        // DatePickerDialog months are zero-based, so the current month is passed
                        // as Month - 1 and today is preselected.
                        return new DatePickerDialog(this, OnDateSet, DateTime.Now.Year, DateTime.Now.Month - 1, DateTime.Now.Day);
                    }
            }
            // Any other id yields no dialog.
            return null;
        }

        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            string mon = " ";
            // MonthOfYear is zero-based; each name carries a leading space as the separator, and
            // an out-of-range value leaves just " ".
            switch (e.MonthOfYear)
            {
                case 0:
                    mon = " January";
                    break;
                case 1:
                    mon = " February";
                    break;
                case 2:
                    mon = " March";
                    break;
                case 3:
                    mon = " April";
                    break;
                case 4:
                    mon = " May";
                    break;
                case 5:
                    mon = " June";
                    break;
                case 6:
                    mon = " July";
                    break;
                case 7:
                    mon = " August";
                    break;
                case 8:
                    mon = " September";
                    break;
                case 9:
                    mon = " October";
                    break;
                case 10:
                    mon = " November";
                    break;
                case 11:
                    mon = " December";
                    break;
            }

            // Example: day 5 with MonthOfYear 2 shows "5 March".
            _btnDate.Text = e.DayOfMonth.ToString() + mon;
            _btnDate.SetTextColor(Color.White);
            // The picked date becomes the new window start, and the list is rebuilt at once.
            _searchDate = e.Date;

            _datesList = _dp.EventDateList.Where(ed => ed.EventStart >= _searchDate && ed.EventStart <= _searchDate.AddDays(_dayRange)).ToList();
            UpdateFavouritesList();
            _evAdapter.Refresh(_datesList);

        }

        protected void SetSwitchButtons()
        {
            var _btnListMany = FindViewById<Button>(Resource.Id.btnListSearchMany);

            _btnListMany.Click += (object sender, EventArgs e) =>
            {
                
                var intent = new Intent(this, typeof(SearchEvents));
                StartActivity(intent);
            };

            // The btnMap button is painted in the pressed colour and disabled.
            Button _btnListEvents = (Button)FindViewById(Resource.Id.btnMap);
            LayerDrawable _btnListEventsLayered = (LayerDrawable)_btnListEvents.Background;
            _btnListEventsLayered.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            _btnListEvents.Enabled = false;

            if (_switchButtons == null)
            {
                //store switch buttons
                this._switchButtons = new Button[]
                {
                    this.FindViewById<Button>(Resource.Id.btnListVenues),
                    this.FindViewById<Button>(Resource.Id.btnMap)
                };
            }

            var _btnListVenues = FindViewById<Button>(Resource.Id.btnListVenues);

            
                // Only layer 0 of the LayerDrawable background is tinted, leaving any other layers
                // as they are.
                LayerDrawable _btnListVenuesLayered = (LayerDrawable)_btnListVenues.Background;
                _btnListVenuesLayered.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                _btnListVenues.Enabled = true;
                        // Collects one Entry per shown date, so an event with several dates in the
                        // window adds its entry several times.
                        _btnListVenues.Click += (object sender, EventArgs e) =>
                {
                   
                    List<Entry> entries = new List<Entry>();

                    foreach (EventDates ed in _datesList)
                    {
                        entries.Add(ed.Event.Entry);
                    }
                    _dp.LocationSearchResultList = entries;

                    // Map mode and the range values go along so the map screen can work from the
                    // same window.
                    _dp.SearchMode = SearchResultsMode.Map;
                    var intent = new Intent(this, typeof(ResultsMapEvents));
                    intent.PutExtra("searchDate", _searchDate.ToString());
                    intent.PutExtra("dayRange", _dayRange);
                    this.StartActivity(intent);

                };
            _btnFavourites = this.FindViewById<ImageButton>(Resource.Id.btnFavourites);
            _btnFavourites.Click += (object sender, EventArgs e) =>
            {
                // The flag lives on the shared provider, so it is still set when this screen
                // resumes.
                _dp.ShowFavouritesOnly = !_dp.ShowFavouritesOnly;

                UpdateFavouritesList();

                setFavouriteButton();

                _evAdapter.Refresh(_datesList);
            };

            var _btnHome = FindViewById<Button>(Resource.Id.btnHome);

            _btnHome.Click += (object sender, EventArgs e) =>
            {
                GoToHome();
            };
             
        }

        /// <summary>
        /// In favourites mode this filters the current list; Except also drops repeated items.
        /// Turning the mode off takes the else branch, which rebuilds the full window from fresh
        /// dates.
        /// </summary>
        protected void UpdateFavouritesList()
        {
            List<EventDates> unFavourite = new List<EventDates>();

            if (_dp.ShowFavouritesOnly)
            {
                foreach (EventDates e in _datesList)
                {
                    if (!e.Event.Entry.Favourite)
                    {
                        unFavourite.Add(e);
                    }
                }

                _datesList = _datesList.Except(unFavourite).ToList();

            }
            else
            {
                _dp.PopulateEventDatesArrayBySearch();

                _datesList = _dp.EventDateList.Where(ed => ed.EventStart >= _searchDate && ed.EventStart <= _searchDate.AddDays(_dayRange)).ToList();
            }
        }

        /// <summary>
        /// Each configuration colour is a hex string without "#", so one is prefixed before
        /// ParseColor.
        /// </summary>
        protected void setColors()
        {
            RelativeLayout _topBar = (RelativeLayout)FindViewById(Resource.Id.relativeLayoutTop);
            LayerDrawable _topBarLayered = (LayerDrawable)_topBar.Background;
            _topBarLayered.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
            _topBar.Invalidate();
            // Dispose releases the C# wrappers once they are no longer used; the views stay in the
            // layout.
            _topBar.Dispose();
            _topBarLayered.Dispose();


            Button[] topbarbuttons = new Button[]
            {
                (Button)FindViewById(Resource.Id.btnHome),
                (Button)FindViewById(Resource.Id.btnListSearchMany),
                (Button)FindViewById(Resource.Id.btnListVenues),
                (Button)FindViewById(Resource.Id.btnMap)
            };

            foreach (Button topbarbutton in topbarbuttons)
            {
                // A background that is not a LayerDrawable fails the cast, so the catch tints the
                // whole background with Multiply instead of tinting layer 0 with SrcIn.
                try
                {
                    LayerDrawable test = (LayerDrawable)topbarbutton.Background;
                    test.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                }
                catch
                {
                    topbarbutton.Background.SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.Multiply);
                }

                topbarbutton.SetTextColor(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
                topbarbutton.Dispose();
            }

            RelativeLayout _bottomBar = (RelativeLayout)FindViewById(Resource.Id.bottomControlsLayout);
            LayerDrawable _bottomBarLayered = (LayerDrawable)_bottomBar.Background;
            _bottomBarLayered.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
            _bottomBar.Invalidate();
            _bottomBarLayered.Dispose();
            _bottomBar.Dispose();


            // The logo is replaced only when a URL is configured; otherwise the layout's image
            // stays.
            if (!string.IsNullOrEmpty(_dp.CurrentConfiguration.LogoUrl))
            {
                ImageView _logo = this.FindViewById<ImageView>(Resource.Id.logo_imageView);
                _logo.SetImageDrawable(ImageManager.Instance.GetImage(_dp.CurrentConfiguration.LogoUrl, null));
                _logo.Dispose();
            }
        }

        /// <summary>
        /// Back always goes to Home rather than to the previous screen.
        /// </summary>
        public override void OnBackPressed()
        {
            GoToHome();
        }

        protected void GoToHome()
        {
            Intent intent = new Intent(this, typeof(Home));
            // ClearTop makes an existing Home instance come forward and closes the activities
            // above it.
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        protected void setFavouriteButton()
        {
            LayerDrawable _btnFavLayered = (LayerDrawable)this.FindViewById<ImageButton>(Resource.Id.btnFavourites).Background;
            // Pressed colour while favourites-only is on, normal button colour otherwise; the view
            // is invalidated so the new tint is drawn.
            if (_dp.ShowFavouritesOnly)
            {
                _btnFavLayered.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
            }
            else
            {
                _btnFavLayered.GetDrawable(0).SetColorFilter(Android.Graphics.Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
            }

            this.FindViewById<ImageButton>(Resource.Id.btnFavourites).Invalidate();
            _btnFavLayered.Dispose();

        }

    }
}
