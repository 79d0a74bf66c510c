/*
 * A single shared DataProvider holds in-memory copies of the stored tables plus the current search
 * state, and turns that state into a filtered entry list. Callers reach it through GetInstance. A
 * search runs in three steps inside PopulateSearchResults: PopulateEntriesArrayBySearch reloads
 * EntryList using the active filter subs, area and favourites flag; UpdateSearchDistances writes
 * each entry's Distance in miles from the chosen reference point; then the list is cut to entries
 * within SearchDistance. The update methods for type, pin and town recompute distances but leave
 * LocationSearchResultList alone until the next PopulateSearchResults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.GoogleMaps;
using Android.Locations;
using Android.Preferences;
using AroundMe;
using Android.Util;
using System.Linq.Expressions;
using System.Text;
using Android.Runtime;
using Location=Android.Locations.Location;
using System.Net.NetworkInformation;
using Android.App;

namespace AroundMe
{
	public class DataProvider
	{
		private static object _locker = new object();
		private static object _dataLocker = new object();
		private static object _webserviceLocker = new object();
		private static int _dataThreadSleep = 200;
		
		private static DataProvider _dataProvider;
		/// <summary>
		/// Static, but set by the instance constructor; DBHelper exposes it.
		/// </summary>
		private static DatabaseHelper _dbHelper;
		string _logTag = "MD-DataProvider";
		
		/// <summary>
		/// Private so instances come only from GetInstance; the 8-mile default matches the value
		/// ResetSearch restores.
		/// </summary>
		private DataProvider()
		{
			//Set up defaults
			SearchDistance = 8;			
			LocationSearchResultList = new List<Entry>();
			_dbHelper = new DatabaseHelper();
		}
		
		public DatabaseHelper DBHelper
		{
			get {return _dbHelper;}
		}
		
		public IList<Area> AreaList {get; set;}
		public IList<Entry> EntryList {get; set;}
		public IList<EntryDetail> EntryDetailList {get; set;}
		public IList<Entry_FilterSub> EntryFilterSubList {get; set;}
		public IList<Entry_Area> EntryAreaList {get; set;}
		public IList<EntryImage> EntryImageList {get; set;}
		public IList<Filter> FilterList {get; set;}
		public IList<FilterSub> FilterSubList {get; set;}
		public IList<Town> TownList {get; set;}
		public IList<HomeSlider> HomeSliderList {get; set;}
		public IList<HomeSlider_FilterSub> HomeSliderFilterSubList {get; set;}
		public IList<Event> EventList { get; set;}
		public IList<EventDates> EventDateList { get; set;}
		
		public GeoPoint PinLocation {get; set;}
		public Location CurrentLocation {get; set;}
		public LocationSearchType SearchType {get; set;}
		public SearchResultsMode SearchMode {get; set;}
		public Town SearchTown {get; set;}
		public IList<Entry> LocationSearchResultList {get; set;}
		public Area SearchArea {get; set;}
		public int SearchDistance {get; set;}
		public bool ShowFavouritesOnly {get; set;}
		public bool ShowCurrentLocation {get; set;}
		public bool ShowPin {get; set;}
		
		public int CurrentSliderIndex {get; set;}
		
		public Configuration CurrentConfiguration {get; set;}
		
		
		/// <summary>
		/// Reads the text stored under the lastUpdated preference key, or a fixed default string
		/// when the key is missing; the result is null when that text does not parse as a date.
		/// </summary>
		public DateTime? LastUpdated
		{
			get
			{
				DateTime? result = null;
				DateTime last;
				ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
				if(DateTime.TryParse(settings.GetString("lastUpdated", "2001/01/01"), out last))
				{
					result = last;
				}
				return result;
			}
		}
		

		
		
		
		/// <summary>
		/// Double-checked locking: the unlocked test skips the lock once the instance exists, and
		/// the test inside the lock stops two racing threads from each creating one. Configuration
		/// is loaded inside the lock, so it runs when the instance is first built, not on later
		/// calls.
		/// </summary>
		public static DataProvider GetInstance()
		{
			if (_dataProvider == null)
	        {
				lock (_locker)
	            {
	                // Double-check locking.
	                if (_dataProvider == null)
	                {
				        _dataProvider = new DataProvider();
	                }
				    _dataProvider.PopulateConfiguration();
	            }
	        }
		   return _dataProvider;
		}
		
		/// <summary>
		/// Loads every cached table in full, configuration first so PinLocation can be seeded;
		/// EntryList here holds all entries by name, without the filter, area and favourite limits
		/// that PopulateEntriesArrayBySearch applies.
		/// </summary>
		private void PopulateEntities()
		{
			PopulateConfiguration();
			PopulateEntries();
			PopulateAreas();			
			PopulateTowns();
			PopulateFilters();
			PopulateFilterSubs();
			PopulateHomeSliders();
			PopulateEventDates();
		}
		
		/// <summary>
		/// After this, the next UpdateSearchDistances or PopulateSearchResults reloads EntryList
		/// through the filtered search query rather than the full table.
		/// </summary>
		public void ClearEntities()
		{
			EntryList = null;
			FilterList = null;
			FilterSubList = null;
			HomeSliderList = null;
		}
		
		public void PopulateEntries()
		{
			EntryList = Repository.GetAllOrdered<Entry, string>(e => e.Name);
			Log.Info(_logTag, "Entries Populated");
		}
		
		/// <summary>
		/// Takes the first configuration row by Id, or null when the table is empty. The pin is
		/// seeded from the configured centre only when none is set, so a pin set through
		/// updatePinLocation survives a reload.
		/// </summary>
		public void PopulateConfiguration()
		{
			CurrentConfiguration = Repository.GetAllOrdered<Configuration, string>(e => e.Id).FirstOrDefault();	
			if(CurrentConfiguration != null && PinLocation == null)
			{
				PinLocation = AndroidHelpers.GetGeoPoint(CurrentConfiguration.CenterLatitude, CurrentConfiguration.CenterLongitude);
			}
			Log.Info(_logTag, "Config Populated");
		}
		
		public void PopulateAreas()
		{
			AreaList = Repository.GetAllOrdered<Area, string>(e => e.Name);
			Log.Info(_logTag, "Areas Populated");
		}
		
		public void PopulateTowns()
		{
			TownList = Repository.GetAllOrdered<Town, string>(e => e.Name);
			Log.Info(_logTag, "Towns Populated");
		}
		
		public void PopulateFilters()
		{
			FilterList = Repository.GetAllOrdered<Filter, int>(e => e.Priority);
			Log.Info(_logTag, "Filters Populated");
		}
		
		public void PopulateFilterSubs()
		{
			FilterSubList = Repository.GetAllOrdered<FilterSub, string>(e => e.Name);
			Log.Info(_logTag, "Filtersubs Populated");
		}
		
		public void PopulateHomeSliders()
		{
			HomeSliderList = Repository.GetAllOrdered<HomeSlider, int>(e => e.Priority);
			Log.Info(_logTag, "HomeSliders Populated");
		}
		
		protected void PopulateEntryImages()
		{
			EntryImageList = Repository.GetAllOrdered<EntryImage, int>(e => e.Priority);
			Log.Info(_logTag, "Entry Images Populated");
		}
		
		
		public void PopulateEventDates()
		{
			EventDateList = Repository.GetAllOrdered<EventDates, DateTime>(e => e.EventStart);
		}
		

		
		/// <summary>
		/// Clears the active flag on every filter and filter sub in the database; since the search
		/// queries require filtersub.active = 1, a search after this returns no entries until some
		/// filter sub is switched back on.
		/// </summary>
		public void ResetSearch()
		{
			SearchType = LocationSearchType.All;
			SearchArea = null;
			SearchTown = null;
			SearchDistance = 8;
			Repository.NonQuery("Update FilterSub set active = 0", string.Empty);
			
			//Reset all filter to unselcted
			Repository.NonQuery("Update Filter set active = 0", string.Empty);
		}
		
		/// <summary>
		/// Empties the existing list in place, so anything holding a reference to it sees it empty
		/// at once, unlike PopulateSearchResults, which swaps in a new list.
		/// </summary>
		public void ClearSearchResults()
		{
			if(LocationSearchResultList != null)
			{
				LocationSearchResultList.Clear();
			}
			else
			{
				LocationSearchResultList = new List<Entry>();
			}
			
			ShowCurrentLocation = false;
		}
		
		public void PopulateSearchResults(bool refreshEntriesList)
		{

			// A new list, not a cleared one, so a list or map still showing the old results keeps
			// its rows until it is redrawn.
			if(LocationSearchResultList != null)
			{
				LocationSearchResultList = new List<Entry>();
			}			
			
			// EntryList is reloaded when asked or when nothing is loaded; otherwise the last query
			// result is reused and only the distances and the cut are redone.
			if(refreshEntriesList || EntryList == null)
			{
				PopulateEntriesArrayBySearch();
			}			
			
			// Must run before the switch, because the distance cases filter on the Distance values
			// it writes.
			UpdateSearchDistances();
			
			switch(SearchType)
			{
			case LocationSearchType.All:
			case LocationSearchType.Area:
				// All and Area take every loaded entry, since their distances are all 0 and the
				// query has already applied any area limit.
				LocationSearchResultList = EntryList.ToList();
				break;
			case LocationSearchType.MyLocation:
			case LocationSearchType.Town:
			case LocationSearchType.Pin:
				if(EntryList != null)
				{
					// Entries with no reference point carry -1 and drop out here. With
					// SearchDistance 8, an entry 12,874.752 m away is exactly 8 miles and stays;
					// one 16,093.44 m away is 10 miles and is left out.
					LocationSearchResultList = EntryList.Where(e => e.Distance <= SearchDistance && e.Distance >= 0).ToList();
				}
				break;
			}			
		}
		
		/// <summary>
		/// Both queries return each qualifying entry once, even when several of its filter subs are
		/// active, and skip entries with a null or zero latitude or longitude. The area query adds
		/// a join on entry_area and binds SearchArea.Id to its placeholder; an Area search with no
		/// area falls back to the general query. The {0} slot takes the favourites clause or
		/// nothing.
		/// </summary>
		protected void PopulateEntriesArrayBySearch()
		{
			string sqlGeneralAll = @"SELECT Distinct entry.* FROM entry 
inner join entry_filtersub on entry.id = entry_filtersub.entryid 
inner join filtersub on entry_filtersub.filtersubid = filtersub.id 
where filtersub.active = 1
AND entry.longitude IS NOT NULL
AND entry.longitude != 0
AND entry.latitude IS NOT NULL
AND entry.latitude != 0   
{0} 
 ORDER BY entry.Name ASC";
			
			string sqlGeneralwArea = @"SELECT Distinct entry.* FROM entry 
inner join entry_filtersub on entry.id = entry_filtersub.entryid 
inner join filtersub on entry_filtersub.filtersubid = filtersub.id 
inner join entry_area on entry.id = entry_area.entryid 
where filtersub.active = 1
AND entry.longitude IS NOT NULL
AND entry.longitude != 0
AND entry.latitude IS NOT NULL
AND entry.latitude != 0  
AND entry_area.areaid = ? 
{0} 
 ORDER BY entry.Name ASC";
			string sqlAddFav = " AND entry.favourite = 1 ";

			
			switch(SearchType)
			{
			case LocationSearchType.Area:
				if(SearchArea != null)
				{
					EntryList = Repository.QueryDb<Entry>(string.Format(sqlGeneralwArea, (ShowFavouritesOnly ? sqlAddFav : string.Empty)), SearchArea.Id);
				}
				else
				{
					EntryList = Repository.QueryDb<Entry>(string.Format(sqlGeneralAll, (ShowFavouritesOnly ? sqlAddFav : string.Empty)), string.Empty);
				}
			
				break;
			default:
				EntryList = Repository.QueryDb<Entry>(string.Format(sqlGeneralAll, (ShowFavouritesOnly ? sqlAddFav : string.Empty)), string.Empty);
				break;
			}
		}
		
		/// <summary>
		/// Mirrors the entry search for event dates: the area query reaches an area through the
		/// event's entry, so it also needs that entry to have coordinates, and it orders by entry
		/// name instead of start time.
		/// </summary>
		public void PopulateEventDatesArrayBySearch()
		{
			string sqlGeneralAll = @"SELECT Distinct EventDates.* 
FROM EventDates inner join event_filtersub on EventDates.EventId = event_filtersub.eventid 
inner join filtersub on event_filtersub.filtersubid = filtersub.id where filtersub.active = 1 
ORDER BY EventDates.EventStart ASC";
			
			string sqlGeneralwArea = @"SELECT Distinct EventDates.* 
FROM EventDates inner join event_filtersub on EventDates.EventId = event_filtersub.eventid 
inner join filtersub on event_filtersub.filtersubid = filtersub.id
inner join event on EventDates.EventId = event.id
inner join entry on event.entryId = entry.id
inner join entry_area on entry.id = entry_area.entryid 
where filtersub.active = 1
AND entry.longitude IS NOT NULL
AND entry.longitude != 0
AND entry.latitude IS NOT NULL
AND entry.latitude != 0  
AND entry_area.areaid = ? 
ORDER BY entry.Name ASC";

			switch(SearchType)
			{
			case LocationSearchType.Area:
				if(SearchArea != null)
				{
					EventDateList = Repository.QueryDb<EventDates>(sqlGeneralwArea, SearchArea.Id);
				}
				else
				{
					EventDateList = Repository.QueryDb<EventDates>(sqlGeneralAll);
				}			
				break;
			default:
				EventDateList = Repository.QueryDb<EventDates>(sqlGeneralAll);
				break;
			}
		}
		
		/// <summary>
		/// These update methods change one part of the search state and recompute distances at
		/// once, but LocationSearchResultList keeps its old contents until PopulateSearchResults
		/// runs.
		/// </summary>
		public void updateSearchType(LocationSearchType searchType)
		{
			SearchType = searchType;
			UpdateSearchDistances();
		}
		
		public void updatePinLocation(GeoPoint pinLocation)
		{
			PinLocation = pinLocation;
			UpdateSearchDistances();
		}
		
		public void UpdateSearchTown(Town searchTown)
		{
			SearchTown = searchTown;
			UpdateSearchDistances();
		}
		
		public void UpdateCurrentLocation()
		{
		}
		
		/// <summary>
		/// Gives every entry a Distance for the current search type: miles from the pin, town or
		/// device location when that point is set, -1 when it is missing, and 0 for Area and All.
		/// The pin is held in microdegrees, so 51500000 becomes 51.5 degrees.
		/// </summary>
		protected void UpdateSearchDistances()
		{	
			if(EntryList == null)
			{
				PopulateEntriesArrayBySearch();
			}

			switch(SearchType)
			{
			case LocationSearchType.Pin:
				if(PinLocation != null)
				{
					UpdateEntryDistanceFromPoint(PinLocation.LatitudeE6 / 1E6,  PinLocation.LongitudeE6  / 1E6);
				}
				else
				{
					UpdateEntryDistanceTo(-1);
				}
				break;
			case LocationSearchType.Town:
				if(SearchTown != null)
				{
					UpdateEntryDistanceFromPoint(SearchTown.Latitude,  SearchTown.Longitude);					
				}
				else
				{
					UpdateEntryDistanceTo(-1);
				}
				break;
			case LocationSearchType.MyLocation:
				if(CurrentLocation != null)
				{
					UpdateEntryDistanceFromPoint(CurrentLocation.Latitude,  CurrentLocation.Longitude);
				}
				else
				{
					UpdateEntryDistanceTo(-1);
				}
				break;
			case LocationSearchType.Area:
			case LocationSearchType.All:
				UpdateEntryDistanceTo(0);
				break;
			}
		}
		
		protected void UpdateEntryDistanceTo(float distance)
		{
			foreach(Entry entry in EntryList)
			{
				entry.Distance = distance;
			}
		}
		
		/// <summary>
		/// Location.DistanceBetween writes the distance in metres to results[0]; dividing by
		/// 1609.344 metres per mile gives miles, so 4828.032 m becomes 3 miles.
		/// </summary>
		protected void UpdateEntryDistanceFromPoint(double latitude, double longitude)
		{
			foreach(Entry entry in EntryList)
			{
				float[] results = new float[1];
				Location.DistanceBetween(latitude, longitude, entry.Latitude, entry.Longitude, results);
				float metersToMiles = 1609.344f;
				if(results != null && results.Length > 0)
				{
					entry.Distance = results[0]/metersToMiles;
				}
			}
		}		

	}

}
