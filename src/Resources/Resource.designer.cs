// Resource ids of the app, written by hand as the Xamarin.Android build generates Resource.designer.cs.
// Resource.Drawable.orange is the id of <color name="orange"> in values/colors.xml: GetColor(id) finds a colour by its id's name.
namespace AroundMe
{
	public partial class Resource
	{
		public partial class Layout
		{
			public const int DetailItemView = 0x7f030000;
			public const int EntryDetailView = 0x7f030001;
			public const int EntryList = 0x7f030002;
			public const int EventsList_RowLayout = 0x7f030003;
			public const int EventsScreen = 0x7f030004;
			public const int FilterListItem = 0x7f030005;
			public const int FilterListSubItem = 0x7f030006;
			public const int FilterView = 0x7f030007;
			public const int Home = 0x7f030008;
			public const int Info = 0x7f030009;
			public const int ResultsMap = 0x7f03000a;
			public const int ResultsMapEvents = 0x7f03000b;
			public const int RowForCommandEntry = 0x7f03000c;
			public const int RowForMap = 0x7f03000d;
			public const int Search = 0x7f03000e;
			public const int SearchFilter_Item = 0x7f03000f;
			public const int SearchFilter_Item_Parent = 0x7f030010;
			public const int SpinnerItem = 0x7f030011;
			public const int UpdateScreen = 0x7f030012;
			public const int search_results = 0x7f030013;
		}

		public partial class Id
		{
			public const int EventsList_rowAddCalenderButton = 0x7f050000;
			public const int EventsList_rowBuffer = 0x7f050001;
			public const int EventsList_rowDateRow = 0x7f050002;
			public const int EventsList_rowEntryImage = 0x7f050003;
			public const int EventsList_rowEntryImageFavourite = 0x7f050004;
			public const int EventsList_rowEntryName = 0x7f050005;
			public const int EventsList_rowEventName = 0x7f050006;
			public const int EventsList_rowIntro = 0x7f050007;
			public const int LinearLayoutTop = 0x7f050008;
			public const int bottomControlsLayout = 0x7f050009;
			public const int bottom_bar_layout = 0x7f05000a;
			public const int btnAddToCal = 0x7f05000b;
			public const int btnBack = 0x7f05000c;
			public const int btnBackto = 0x7f05000d;
			public const int btnBook = 0x7f05000e;
			public const int btnBookNow = 0x7f05000f;
			public const int btnCall = 0x7f050010;
			public const int btnCurrentLocation = 0x7f050011;
			public const int btnDate = 0x7f050012;
			public const int btnDirections = 0x7f050013;
			public const int btnEmail = 0x7f050014;
			public const int btnFavourites = 0x7f050015;
			public const int btnFavs = 0x7f050016;
			public const int btnGo = 0x7f050017;
			public const int btnHome = 0x7f050018;
			public const int btnLeft = 0x7f050019;
			public const int btnList = 0x7f05001a;
			public const int btnListSearchMany = 0x7f05001b;
			public const int btnListVenues = 0x7f05001c;
			public const int btnListView = 0x7f05001d;
			public const int btnListingsView = 0x7f05001e;
			public const int btnMap = 0x7f05001f;
			public const int btnMapView = 0x7f050020;
			public const int btnMaximize = 0x7f050021;
			public const int btnMore = 0x7f050022;
			public const int btnMoreInfo = 0x7f050023;
			public const int btnMyLocation = 0x7f050024;
			public const int btnNewSearch = 0x7f050025;
			public const int btnPhone = 0x7f050026;
			public const int btnPin = 0x7f050027;
			public const int btnPinLocation = 0x7f050028;
			public const int btnProgressCancel = 0x7f050029;
			public const int btnRefresh = 0x7f05002a;
			public const int btnResultsList = 0x7f05002b;
			public const int btnResultsMap = 0x7f05002c;
			public const int btnRight = 0x7f05002d;
			public const int btnSetPinLocation = 0x7f05002e;
			public const int btnShare = 0x7f05002f;
			public const int btnShowFavourites = 0x7f050030;
			public const int btnSrchAll = 0x7f050031;
			public const int btnSrchArea = 0x7f050032;
			public const int btnSrchPin = 0x7f050033;
			public const int btnSrchText = 0x7f050034;
			public const int btnSrchTown = 0x7f050035;
			public const int btnWebsite = 0x7f050036;
			public const int btnWebsiteGo = 0x7f050037;
			public const int buttonConfirmSearchType = 0x7f050038;
			public const int buttonFilterCancel = 0x7f050039;
			public const int buttonSearchTypeArea = 0x7f05003a;
			public const int buttonSearchTypeEntireDatabase = 0x7f05003b;
			public const int buttonSearchTypeMyLocation = 0x7f05003c;
			public const int buttonSearchTypePin = 0x7f05003d;
			public const int buttonSearchTypeTown = 0x7f05003e;
			public const int ddWithin = 0x7f05003f;
			public const int drag_map = 0x7f050040;
			public const int eventsList = 0x7f050041;
			public const int extraText = 0x7f050042;
			public const int filterSubList = 0x7f050043;
			public const int footerBar = 0x7f050044;
			public const int gHomeSliders = 0x7f050045;
			public const int headerBar = 0x7f050046;
			public const int imageViewFilterSubItemIcon = 0x7f050047;
			public const int imageViewFilterTick = 0x7f050048;
			public const int imgBarLogo = 0x7f050049;
			public const int imgEntryFavourite = 0x7f05004a;
			public const int imgEntryImage = 0x7f05004b;
			public const int imgFavourite = 0x7f05004c;
			public const int imgLogo = 0x7f05004d;
			public const int imgTitleBar = 0x7f05004e;
			public const int ivFilterImage = 0x7f05004f;
			public const int ivFilterSelect = 0x7f050050;
			public const int ivInfoHomeImage = 0x7f050051;
			public const int ivInfoImage = 0x7f050052;
			public const int ivLogo = 0x7f050053;
			public const int iv_Logo = 0x7f050054;
			public const int ivloading = 0x7f050055;
			public const int layoutBottomBar = 0x7f050056;
			public const int lblNoResults = 0x7f050057;
			public const int lblWhere = 0x7f050058;
			public const int linearLayoutFilterItems = 0x7f050059;
			public const int linearLayoutFilterList = 0x7f05005a;
			public const int linearLayoutFilterSubItem = 0x7f05005b;
			public const int linearlayoutAreaSelector = 0x7f05005c;
			public const int llAreaSelectors = 0x7f05005d;
			public const int llFilters = 0x7f05005e;
			public const int llListing = 0x7f05005f;
			public const int llMapButton = 0x7f050060;
			public const int llPager = 0x7f050061;
			public const int llProgress = 0x7f050062;
			public const int llSFI = 0x7f050063;
			public const int logo_imageView = 0x7f050064;
			public const int lvEntries = 0x7f050065;
			public const int lvResults = 0x7f050066;
			public const int mvSearchResults = 0x7f050067;
			public const int pmImgGallery = 0x7f050068;
			public const int pmLayGalleryPageImages = 0x7f050069;
			public const int progress_circular = 0x7f05006a;
			public const int progress_horizontal = 0x7f05006b;
			public const int relativeLayoutSearchHead = 0x7f05006c;
			public const int relativeLayoutTop = 0x7f05006d;
			public const int rlBottomBar = 0x7f05006e;
			public const int rlDetailScreenBottomBar = 0x7f05006f;
			public const int rlMap = 0x7f050070;
			public const int rlSearchLocationMap = 0x7f050071;
			public const int rlTopBar = 0x7f050072;
			public const int sAreaSelector = 0x7f050073;
			public const int sTownSelector = 0x7f050074;
			public const int sbDistance = 0x7f050075;
			public const int seekBarSearchDistance = 0x7f050076;
			public const int spinnerAreaSelect = 0x7f050077;
			public const int spinnerTownSelect = 0x7f050078;
			public const int srLocationMap = 0x7f050079;
			public const int textSearchTypeMain = 0x7f05007a;
			public const int textViewFilterName = 0x7f05007b;
			public const int textViewFilterSubItemName = 0x7f05007c;
			public const int textViewSearchHeadTitle = 0x7f05007d;
			public const int titlebar = 0x7f05007e;
			public const int topBar = 0x7f05007f;
			public const int top_bar = 0x7f050080;
			public const int tvFilterItemTitle = 0x7f050081;
			public const int tvNoResults = 0x7f050082;
			public const int tvProgression = 0x7f050083;
			public const int tvSearchTypeDetail = 0x7f050084;
			public const int txtBarHeading = 0x7f050085;
			public const int txtDescription = 0x7f050086;
			public const int txtDistance = 0x7f050087;
			public const int txtEntryNotes = 0x7f050088;
			public const int txtEntryTitle = 0x7f050089;
			public const int txtFilterName = 0x7f05008a;
			public const int vMapButtons = 0x7f05008b;
			public const int vsSearchResults = 0x7f05008c;
			public const int vwTop = 0x7f05008d;
			public const int wbDescription = 0x7f05008e;
			public const int webView1 = 0x7f05008f;
			public const int wvInfoWebview = 0x7f050090;
		}

		public partial class Drawable
		{
			public const int ball_image = 0x7f020000;
			public const int dot = 0x7f020001;
			public const int fav = 0x7f020002;
			public const int faved = 0x7f020003;
			public const int favourite_star_empty = 0x7f020004;
			public const int favourite_star_full = 0x7f020005;
			public const int icon_Favourites = 0x7f020006;
			public const int icon_Favourites_Empty = 0x7f020007;
			public const int launch_screen = 0x7f020008;
			public const int markers = 0x7f020009;
			public const int orange = 0x7f02000a;
			public const int pager_not_selected_light = 0x7f02000b;
			public const int pager_selected_light = 0x7f02000c;
			public const int pin = 0x7f02000d;
			public const int pin_gold = 0x7f02000e;
			public const int pin_gold_small = 0x7f02000f;
			public const int pin_unvisited = 0x7f020010;
			public const int placeholder = 0x7f020011;
			public const int red_pin = 0x7f020012;
			public const int rounded_edges_circle = 0x7f020013;
		}

		public partial class String
		{
			public const int OKText = 0x7f040000;
			public const int Search_Type_Desc = 0x7f040001;
			public const int Search_Type_Desc_Area = 0x7f040002;
			public const int Search_Type_Desc_Database = 0x7f040003;
			public const int SrchAll = 0x7f040004;
			public const int SrchArea = 0x7f040005;
			public const int SrchText = 0x7f040006;
			public const int cancel_body = 0x7f040007;
			public const int cancel_title = 0x7f040008;
			public const int data_start_network_failed = 0x7f040009;
			public const int error_title = 0x7f04000a;
			public const int pop_notconnected_body = 0x7f04000b;
			public const int pop_notconnected_title = 0x7f04000c;
		}

		public partial class Color
		{
			public const int translucentgrey = 0x7f060000;
		}
	}
}
