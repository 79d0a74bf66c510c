/*
 * Shows the detail screen for one search result, chosen by the "EntryId" extra on the starting
 * intent and looked up in the shared DataProvider's search list. OnCreate fills the heading, an
 * HTML description and an image gallery with one pager dot per image. It wires call, book,
 * directions, email and favourite actions, enabling call and book only when their data exists.
 * Every colour comes from the provider's current configuration through SetColors. Back, whether on
 * screen or from the hardware key, only finishes the activity.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Android.Net;
using Android.Graphics.Drawables;
using Android.Graphics;
using Uri = Android.Net.Uri;

namespace AroundMe
{
	[Activity (Label = "Entry Detail", Theme="@android:style/Theme.NoTitleBar")]			
	public class ItemDetail : Activity
	{
		private DataProvider _dp;
		private object _resultLocker = new object();
		private Entry _entry;
		/// <summary>
		/// _buttons and _imageButtons must be filled before SetColors runs, since it tints each of
		/// them.
		/// </summary>
		private Button[] _buttons;
		private ImageButton[] _imageButtons;
		private CustomGallery _gallery;
		/// <summary>
		/// One dot per gallery image, indexed by gallery position.
		/// </summary>
		private ImageView[] _pagerItems;
		#region Constructors
		
		public ItemDetail ()
		{
		}
		#endregion
		#region Overrides

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);	

			//If above API 18, I am disabling screen real estate, set to portrait mode.
			//Too much real estate wtih new large screens/aspect ratio
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) //KitKat (Nexus 5 landscape on explore, looks better)
            	this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			
			// Create your application here
			SetContentView (Resource.Layout.DetailItemView);
			_dp = DataProvider.GetInstance();
			
			//Get boundle
			string itemId = Intent.Extras.GetString("EntryId");
			// When no entry in the current list has this id, none of the entry views or handlers
			// are set up, and only the logo below loads.
			_entry = _dp.LocationSearchResultList.FirstOrDefault(e => e.Id == itemId);
			if (_entry != null)
			{
				TextView txtListName = FindViewById<TextView>(Resource.Id.txtBarHeading);
				TextView txtListDescription = FindViewById<TextView>(Resource.Id.txtDescription);
				WebView wbDescription = FindViewById<WebView>(Resource.Id.wbDescription);
				Button btnBook = FindViewById<Button>(Resource.Id.btnBook);
				Button btnBack = FindViewById<Button>(Resource.Id.btnBack);
				ImageButton btnEmail = FindViewById<ImageButton>(Resource.Id.btnEmail);
				ImageButton btnCall = FindViewById<ImageButton>(Resource.Id.btnCall);
				ImageButton btnDirections = FindViewById<ImageButton>(Resource.Id.btnDirections);
				ImageView ivFavourite = FindViewById<ImageView>(Resource.Id.imgFavourite);
				
				if (_buttons == null)
					_buttons = new Button[] { btnBack, btnBook };
					
				if (_imageButtons == null)
					_imageButtons = new ImageButton[] { btnEmail, btnCall, btnDirections };
				
				// Called after both arrays are filled, since SetColors walks them.
				SetColors();
				
				_gallery = FindViewById<CustomGallery>(Resource.Id.pmImgGallery);
				// The handler reads _pagerItems when a selection happens, so it sees the array
				// built below: every dot is reset, then the one at the selected position is
				// filled.
				_gallery.ItemSelected += delegate(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e) {
					
					this.RunOnUiThread(new Action(() => {
						//Clean
						foreach (ImageView pagerItem in _pagerItems)
							pagerItem.SetImageResource(Resource.Drawable.rounded_edges_circle);
						_pagerItems[e.Position].SetImageResource(Resource.Drawable.ball_image);
					}));
				};

				ImageListAdapter adapter = new ImageListAdapter(this, _entry.DetailImages);
				_gallery.Adapter = adapter;
				
				//Init page image array
				LinearLayout llPageImages = FindViewById<LinearLayout>(Resource.Id.pmLayGalleryPageImages);
				// The dot count matches the image list the adapter was given, so e.Position stays
				// inside the array.
				int total = _entry.DetailImages.Count;
				_pagerItems = new ImageView[total];
				for (int i = 0; i < total; i++)
				{
					_pagerItems[i] = new ImageView(this);
					_pagerItems[i].SetImageResource(Resource.Drawable.rounded_edges_circle);
					_pagerItems[i].LayoutParameters = new ViewGroup.LayoutParams(20, 20);
					_pagerItems[i].SetScaleType(ImageView.ScaleType.CenterInside);
					_pagerItems[i].SetPadding(5, 0, 5, 0);
				}
				foreach (ImageView v in _pagerItems)
					llPageImages.AddView(v);
				
				txtListName.Text = _entry.Name;
				txtListDescription.Text = _entry.Name;
				
				if (_entry.Detail != null)
				{
					// The top bar colour is spliced between the fixed style pieces, then the CSS
					// and the detail text fill the page template.
					string css = Constants.webStyles + _dp.CurrentConfiguration.TopBarColour + Constants.webStylesEnd;
					string content = string.Format(Constants.webTemplateFormatString, css, _entry.Detail.Text);
					
					wbDescription.LoadDataWithBaseURL("fake://blah.com", content, "text/html", "utf-8", "");
					wbDescription.SetMinimumHeight(wbDescription.ContentHeight);
				}
				
				//Setup button clicks
				if (!string.IsNullOrEmpty(_entry.Detail?.Phone))
				{
					btnCall.Click += (sender, e) => 
						{ 
							Intent dialer = new Intent(Intent.ActionDial, Uri.Parse(string.Format("tel:{0}", _entry.Detail.Phone)));
							StartActivity (dialer);
						};
				}
				else
				{
					// With no Detail or no phone, the call button is disabled and gets no handler.
					btnCall.Enabled = false;
				}
				
				string url;
				// A booking URL wins over the web URL; with no Detail, url is null and the book
				// button is disabled.
				if (!string.IsNullOrEmpty(_entry.Detail?.BookUrl))
				   url = _entry.Detail.BookUrl;
				else
				   url = _entry.Detail?.WebUrl;
				
				if (string.IsNullOrEmpty(url))
				{
					btnBook.Enabled = false;	
				}
				else
				{
					if (url.ToLower().IndexOf("http://") == -1 && url.ToLower().IndexOf("https://") == -1)
						url = string.Format("http://{0}", url);
					// The lambda captures url after the prefix is added, and the email handler
					// below reuses the same value.
					btnBook.Click += (sender, e) => 
						{ 
							Intent browser = new Intent(Intent.ActionView);
							browser.SetData (Uri.Parse(url));
							StartActivity (browser);	
						};
				}
				
				// Coordinates are formatted with the invariant culture so the decimal separator is
				// a dot; under a culture that uses commas, 51,5 would break the comma-separated
				// daddr pair.
				btnDirections.Click += (sender, e) => 
					{   
						//Send to Google maps (May add to settings eventually - to allow other maps)
						string strURI = string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://maps.google.com/?daddr={0},{1}", _entry.Latitude, _entry.Longitude);
						Intent directions = new Intent(Intent.ActionView, Uri.Parse(strURI));
						StartActivity (directions);
					};
				
				btnEmail.Click += (sender, e) => 
					{   
						string subjectFormat = "{0} looks like a good place to {1}";
						// In the body, {2} is the book or web URL, or "n/a" when there is none,
						// and {3} is the phone, left empty when Detail or phone is missing.
						string bodyFormat = "This looks like a good place to {0}, '{1}' \nWeb: {2} \nTel: {3}";
						// An id containing the letter v in either case gives "visit" and any other
						// gives "stay"; an id of "V7" yields a subject ending "looks like a good
						// place to visit".
						string metaLabel = _entry.Id.ToLower().IndexOf("v") > -1 ? "visit" : "stay";
						string subject = string.Format(subjectFormat, _entry.Name.Replace("&", "and"), metaLabel);
						// "&" is replaced with "and" in the name; subject and body are then encoded,
						// so no reserved character in them splits the mailto query.
						string text = string.Format(bodyFormat, metaLabel, _entry.Name.Replace("&", "and"), string.IsNullOrEmpty(url) ? "n/a" : url, _entry.Detail?.Phone);
						Intent email = new Intent(Intent.ActionView, Uri.Parse(string.Format("mailto:?subject={0}&body={1}", System.Uri.EscapeDataString(subject), System.Uri.EscapeDataString(text))));
						StartActivity(email);
					};
				
				//Favourite click event handler
				if (_entry.Favourite)
					ivFavourite.SetImageResource(Resource.Drawable.faved);
				
				// Each tap flips and saves the favourite flag on the shared entry, then sets the
				// icon to match.
				ivFavourite.Click += delegate{
						
						//Change state
						_entry.Favourite = !_entry.Favourite;
						_entry.Save ();
						
						//Update UI
						if (_entry.Favourite)
							ivFavourite.SetImageResource(Resource.Drawable.faved);
						else
							ivFavourite.SetImageResource(Resource.Drawable.fav);
							
				};
				
				//Set event click on button
				btnBack.Click += (sender, e) => {
					ReturnToSearchResults();
				};
			}
			
			//Load Logo
			if (!string.IsNullOrEmpty (_dp.CurrentConfiguration.LogoUrl)) {
				ImageView logoImage = FindViewById<ImageView> (Resource.Id.imgBarLogo);
				logoImage.SetImageDrawable (ImageManager.Instance.GetImage (_dp.CurrentConfiguration.LogoUrl, null));
				logoImage.Dispose ();

			}
		}
			
		protected override void OnDestroy ()
		{
			GC.Collect ();
			base.OnDestroy ();
		}

		//overridden back button click
		public override void OnBackPressed()
		{
			// Both the on-screen back button and the hardware back key end here, finishing the
			// activity.
			ReturnToSearchResults();
		}

		//Back to search results - exists incase ordering lost (quick switching on HTC)
		protected void ReturnToSearchResults()
		{
			this.Finish ();		
		}
		
		protected void SetColors()
		{
			//Buttons
			foreach (Button button in _buttons)
			{
				// Each background must be a LayerDrawable; only its first layer is tinted, and
				// SrcIn keeps that layer's shape while taking the new colour.
				LayerDrawable d = (LayerDrawable)button.Background;
				// Configuration colours are stored as hex digits without the "#", which is added
				// here.
				d.GetDrawable (0).SetColorFilter(Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
				// Prefixing "dd" to a six-digit colour makes eight hex digits with the alpha byte
				// first, so the button text is slightly translucent.
				button.SetTextColor(Color.ParseColor ("#dd" + _dp.CurrentConfiguration.TopBarTextColour));
			}
			foreach (ImageButton button in _imageButtons)
			{
				LayerDrawable d = (LayerDrawable)button.Background;
				d.GetDrawable(0).SetColorFilter(Color.ParseColor ("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
			}
			
			//Top bar
			RelativeLayout top = (RelativeLayout)FindViewById(Resource.Id.LinearLayoutTop);
			LayerDrawable topDrawable = (LayerDrawable)top.Background;
			topDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor ("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
			topDrawable.Dispose ();
			top.Invalidate();
			
			//Bottom bar
			RelativeLayout bottombar = (RelativeLayout)FindViewById(Resource.Id.rlDetailScreenBottomBar);
			LayerDrawable bottomBarDrawable = (LayerDrawable)bottombar.Background;
			bottomBarDrawable.GetDrawable(0).SetColorFilter(Color.ParseColor ("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
			bottomBarDrawable.Dispose ();
			bottombar.Invalidate();
			
			//Bar heading label
			TextView label = (TextView)FindViewById(Resource.Id.txtBarHeading);
			// The heading uses the same text colour at full opacity.
			label.SetTextColor(Color.ParseColor ("#" + _dp.CurrentConfiguration.TopBarTextColour));
		}

		#endregion
	}
}
