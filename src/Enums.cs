namespace AroundMe
{
	public enum LocationSearchType
	{
		All,
		Area,
		Town,
		MyLocation,
		Pin
	}

	public enum SearchResultsMode
	{
		Map,
		Listing
	}

	/// <summary>
	/// The orientation the display is in, unlike Android's requested orientation.
	/// </summary>
	public enum ScreenOrientation
	{
		Portrait,
		Landscape,
		Unditermined
	}
}

// Namespaces that files import; their classes live in AroundMe.
namespace AMDataLayer { }
namespace AroundMe.Classes { }
namespace AroundMe.Framework.CustomViews { }
namespace AroundMe.Library.AroundMeWebReference { }
