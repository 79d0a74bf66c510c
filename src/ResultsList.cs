using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using AroundMe;

using MyLocation = Android.Locations.Location;

namespace AroundMe
{
	/// <summary>
	/// Renders the search results in a list view
	/// </summary>
	[Activity(Label = "ResultsList", Theme = "@android:style/Theme.NoTitleBar")]
	public class ResultsList : Activity, ILocationListener
	{

		DataProvider _dp; // The application's data provider
		Button[] _switchButtons; // List of switch buttons
		ViewSwitcher _vsSearchResults;
		EntryItemizedOverlay _entriesOverlay; // Overlay that draws the pins on the map
		PinItemOverlay _pio;
		ImageButton _btnMyLocation;
		ImageButton _btnPinLocation;
		ImageButton _btnFavourites;
		MyLocation _lastLocation;
		ListView _lvResults;
		EntryListAdapter _entriesListAdapter;
		LocationManager _locationManger;
		View _vMapButtons;
		ProgressDialog _progressDiag; // Dialog displayed while waiting for a response from the server
		ImageView _pin;
		object _resultLocker = new Object(); // Used for locking the result list
		bool _destroyed; // Set by OnDestroy, so list work posted by a reload still running is skipped

		/// <summary>
		/// Called when the actvity is created
		/// </summary>
		/// <param name="bundle"></param>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Hack to lock the orientation in KitKat and later...
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			}

			SetContentView(Resource.Layout.EntryList);

			_dp = DataProvider.GetInstance();
			setColors();
			
			// Setup the views
			
			SetSwitchButtons();

			// Bind the list view
			_lvResults = (ListView)FindViewById(Resource.Id.lvEntries);
			_lvResults.ItemClick += (sender, e) =>
			{
				// Get the selected entry and push it into a new Intent, showing the item detail page
				Entry entry = _entriesListAdapter.GetEntryItem(e.Position);

				if (entry != null)
				{
					var intent = new Intent(this, typeof(ItemDetail));
					intent.PutExtra("EntryId", entry.Id);
					StartActivity(intent);
				}
			};

			// Check to see if we should be showing the favourites
			string hsType = this.Intent.GetStringExtra("hsType") ?? ""; // "" = all results, "F" = favourites only
			// Opening with "F" starts the screen in favourites-only mode. The flag is cleared
			// first because the click handler inverts it, so an earlier true value would otherwise
			// be switched off. PerformClick also recolours the button and starts a background
			// reload with the loading dialog.
			if (hsType == "F")
			{
				_dp.ShowFavouritesOnly = false; // Reset the flag, so the favourites button click handler toggles it on
				// This needs _btnFavourites to be assigned already, which SetSwitchButtons does
				// earlier in OnCreate.
				_btnFavourites.PerformClick();
			}

			
		}

		/// <summary>
		/// Called on start up, after OnCreate
		/// </summary>
		protected override void OnStart()
		{
			// OnStart runs again each time the activity comes back into view. The null check keeps
			// one adapter for the activity's lifetime, so the list view is not rebound on every
			// return.
			if (_entriesListAdapter == null)
			{
				_entriesListAdapter = new EntryListAdapter(this, _dp);
			
				// Set the adapter to the ListView, to render the list of files
				_lvResults.Adapter = _entriesListAdapter;
			}

			// The results are fetched only when the data provider holds none. Otherwise the cached
			// results are redrawn, so returning from the detail page does not trigger a new
			// search.
			if (_dp.LocationSearchResultList.Count == 0)
			{
				// Populate the list of search results on a different thread, and show the 'Loading' dialog
				ThreadPool.QueueUserWorkItem(state =>
				{
					RefreshSearchResults(true);
				});
				
				ShowLoadingDiag();

			}
			else
			{
				// We already have results
				RefreshSearchResultsList();
			}

			// The favourites colour is reapplied on every start, because ShowFavouritesOnly lives
			// in the shared data provider and another screen may have changed it.
			setButtonStates();
			
			base.OnStart();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// A location search follows the user while the list is in view, as the map does
			if (_dp.SearchType == LocationSearchType.MyLocation)
				StartLocationUpdates();
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (_locationManger != null)
				_locationManger.RemoveUpdates(this);
		}

		protected override void OnDestroy()
		{
			// The adapter's list is the shared result list, which the map may still show, so it is
			// not cleared.
			_destroyed = true;
			if (_progressDiag != null && _progressDiag.IsShowing)
				_progressDiag.Dismiss();
			_entriesListAdapter.Dispose();
			GC.Collect();
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			GoToHome();
		}

		protected void GoToHome()
		{
			var intent = new Intent(this, typeof(Home));
			// ClearTop removes the activities above an existing Home from the stack. Back and the
			// home button therefore return to that Home instead of stacking another copy.
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		protected void ShowLoadingDiag()
		{
			// Display a loading message
			if (_progressDiag == null)
			{
				_progressDiag = new ProgressDialog(this);
				_progressDiag.Indeterminate = true;
			}
			_progressDiag.SetMessage("Loading results...");
			// This method is called from the UI thread and may be called again, so the one dialog
			// is reused. Show is posted to the UI thread, so it runs after the current work on
			// that thread finishes.
			this.RunOnUiThread(() => _progressDiag.Show());
		}

		protected void RefreshSearchResults(bool refreshEntriesList)
		{
			// Population holds the lock, so a favourites reload and a location reload cannot fill
			// the result list at the same time. The list is redrawn after the lock is released.
			lock (_resultLocker)
			{
				// Refresh search results on a different thread
				_dp.PopulateSearchResults(refreshEntriesList);
			}
			RefreshSearchResultsList();
		}

		/// <summary>
		/// Refresh the list of results and reset the results display
		/// </summary>
		protected void RefreshSearchResultsList()
		{
			lock (_resultLocker)
			{
				// The UI work is only posted to the UI thread, so the lock ends before the posted
				// work runs. The lock orders the posting, not the drawing.
				this.RunOnUiThread(() => {
					if (_destroyed)
						return;
					_entriesListAdapter.NotifyDataSetChanged();					
					_lvResults.InvalidateViews();
					
					// Check to see if we need to show the 'no results' message
					// If no search results returned, then see if we need to display a message to the user
					if (_dp.LocationSearchResultList.Count == 0)
					{
						// A count of zero shows the "no results" label, and any other count hides
						// it.
						FindViewById<TextView>(Resource.Id.lblNoResults).Visibility = ViewStates.Visible;
					}
					else
					{
						FindViewById<TextView>(Resource.Id.lblNoResults).Visibility = ViewStates.Gone;
					}
					
					// Dismiss the Downloading diag message, if it is being shown
					if (_progressDiag != null && _progressDiag.IsShowing)
						_progressDiag.Dismiss();
					
				});
			}
		}
		protected void SetMyLocation(bool trackLocation)
		{
			// Work out where we are currently
			if (trackLocation && _locationManger == null)
			{
				_locationManger = (LocationManager)GetSystemService(Context.LocationService);
			}
		}

		/// <summary>
		/// Start the location updates
		/// </summary>
		protected void StartLocationUpdates()
		{
			if (_locationManger == null)
			{
				_locationManger = (LocationManager)GetSystemService(Context.LocationService);
			}

			// Listen for changes to our location
			_locationManger.RequestLocationUpdates(LocationManager.GpsProvider, 5000, 100, this);
			_locationManger.RequestLocationUpdates(LocationManager.NetworkProvider, 500, 100, this);

		}
		
		/// <summary>
		/// Sets up the results list / map toggle buttons
		/// </summary>
		protected void SetSwitchButtons()
		{
			Button btnNewSearch = FindViewById<Button>(Resource.Id.btnNewSearch);
			btnNewSearch.Click += (sender, e) => {
				Intent i = new Intent(this, typeof(Search));
				StartActivity(i);
			};
			
			// Layer 0 of the list button is tinted with the pressed colour and the button is
			// disabled, marking it as the current view. This overrides the plain colour that
			// setColors gave all four buttons.
			LayerDrawable layerDrawable = (LayerDrawable)FindViewById<Button>(Resource.Id.btnResultsList).Background;
			Drawable shapeDrawable = layerDrawable.GetDrawable(0);
			shapeDrawable.SetColorFilter(Color.ParseColor("#"+_dp.CurrentConfiguration.ButtonPressedColour),PorterDuff.Mode.SrcIn);

			FindViewById<Button>(Resource.Id.btnResultsList).Enabled = false;

			if (_switchButtons == null)
			{
				_switchButtons = new Button[] { FindViewById<Button>(Resource.Id.btnResultsMap), FindViewById<Button>(Resource.Id.btnResultsList) };
			}

			Button btnMap = FindViewById<Button>(Resource.Id.btnResultsMap);
			LayerDrawable mapLayerDrawable = (LayerDrawable)btnMap.Background;
			Drawable mapShapeDrawable = mapLayerDrawable.GetDrawable(0);
			mapShapeDrawable.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
			btnMap.Enabled = true;
			btnMap.Click += (object sender, EventArgs e) =>
				{
					_dp.SearchMode = SearchResultsMode.Map;
					var intent = new Intent(this, typeof(ResultsMap));
					// Open the map intent
					StartActivity(intent);
					// Finish closes the list, so the map screen replaces it and does not sit on
					// top of it.
					Finish();

				};

			_btnFavourites = FindViewById<ImageButton>(Resource.Id.btnFavourites);
			_btnFavourites.Click += (btnFavouritesClick);

			// The Bottom Bar home button should go back 'Home'
			Button home = FindViewById<Button>(Resource.Id.btnHome);
			home.Click += (sender, e) => { GoToHome(); };

		}

		/// <summary>
		/// Sets the state of the Favourites button
		/// </summary>
		protected void setButtonStates()
		{
			LayerDrawable btnFavLD = (LayerDrawable)FindViewById<ImageButton>(Resource.Id.btnFavourites).Background;

			if (_dp.ShowFavouritesOnly)
			{
				btnFavLD.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
			}
			else
			{
				btnFavLD.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
			}
			FindViewById<ImageButton>(Resource.Id.btnFavourites).Invalidate();

			// Only the wrapper for the background drawable is released here. The tint stays on the
			// view.
			btnFavLD.Dispose();
		}

		/// <summary>
		/// Styles the title and top level buttons to applications colour scheme.
		/// Extracted from OnCreate
		/// </summary>
		protected void setColors()
		{
			// Set the title bar colour
			RelativeLayout titleBar = (RelativeLayout)FindViewById(Resource.Id.titlebar);
			LayerDrawable tb_ld = (LayerDrawable)titleBar.Background;
			tb_ld.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
			titleBar.Invalidate();
			titleBar.Dispose();
			tb_ld.Dispose();

			/* START Buttons located at the top of the results list page (map/list/new search buttons) */
			Button[] btns = { FindViewById<Button>(Resource.Id.btnHome), 
								FindViewById<Button>(Resource.Id.btnNewSearch),
								FindViewById<Button>(Resource.Id.btnResultsMap),
			                    FindViewById<Button>(Resource.Id.btnResultsList)};

			// Buttons whose background is not a LayerDrawable fail the cast and fall to the catch.
			// There the whole background is tinted with Multiply instead.
			foreach (Button btn in btns)
			{
				try
				{
					LayerDrawable b_ld = (LayerDrawable)btn.Background;
					b_ld.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
				}
				catch
				{
					// Must not be an LayerDrawable, probably ButtonBackground. Try this...
					btn.Background.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.Multiply);
				}
				btn.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour)); // set the button text colours

				btn.Dispose();
			}
			/* END Buttons located at the top of the results list page */


			RelativeLayout bottomBar = (RelativeLayout)FindViewById(Resource.Id.layoutBottomBar);
			LayerDrawable bb_ld = (LayerDrawable)bottomBar.Background;
			bb_ld.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
			bottomBar.Invalidate();
			bb_ld.Dispose();
			bottomBar.Dispose();

			/* START Constuct logo and assign it to the title bar */
			if (!string.IsNullOrEmpty(_dp.CurrentConfiguration.LogoUrl))
			{
				// Assign the logo to the title bar image
				ImageView iv = FindViewById<ImageView>(Resource.Id.imgTitleBar);

				// The image is requested without a callback, so the drawable returned by this call
				// is what gets shown.
				iv.SetImageDrawable(ImageManager.Instance.GetImage(_dp.CurrentConfiguration.LogoUrl, null)); // null = no callback function

				iv.Dispose();
			}
			/* END Constuct logo and assign it to the title bar */
		}

		protected void btnFavouritesClick(object sender, EventArgs e)
		{
			// Set opposite favourites value and refresh the list
			_dp.ShowFavouritesOnly = !_dp.ShowFavouritesOnly;

			LayerDrawable btnFavLD = (LayerDrawable)((ImageButton)sender).Background;

			if (_dp.ShowFavouritesOnly)
			{
				btnFavLD.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonPressedColour), PorterDuff.Mode.SrcIn);
			}
			else
			{
				btnFavLD.GetDrawable(0).SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
			}
			((ImageButton)sender).Invalidate();

			btnFavLD.Dispose();

			ShowLoadingDiag();

			ThreadPool.QueueUserWorkItem(state =>
			{
				RefreshSearchResults(true);
			});
		}

		#region ILocationListener Members

		public void OnLocationChanged(MyLocation location)
		{

			// Location changes are used only for location searches, and are ignored for every
			// other search type.
			if (_dp.SearchType == LocationSearchType.MyLocation)
			{
				// Only update the location if it has changed by at least 100 metres
				if (_dp.CurrentLocation == null || location.DistanceTo(_dp.CurrentLocation) >= 100)
				{
					// Set the location manager to update less frequently
					_locationManger.RemoveUpdates(this);
					// Only the GPS listener is registered again here, so after the first accepted
					// fix the network provider stops reporting.
					_locationManger.RequestLocationUpdates(LocationManager.GpsProvider, 5000, 100, this);

					_dp.CurrentLocation = location;

					ThreadPool.QueueUserWorkItem(state =>
					{
						// False is passed here, unlike the favourites and start-up reloads, and no
						// loading dialog is shown for location refreshes.
						RefreshSearchResults(false);
					});
				}
			}
		}

		public void OnProviderDisabled(string provider)
		{
			Toast.MakeText(this, "Location updates stopped", ToastLength.Short).Show();
		}

		public void OnProviderEnabled(string provider)
		{
			Toast.MakeText(this, "Location updates started", ToastLength.Short).Show();
		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{
		}

		#endregion
	}

}
