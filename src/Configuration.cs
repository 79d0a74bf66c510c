/*
 * A plain stored row of app-wide settings: colour strings, a map centre with a radius in whole
 * miles, several image URLs and four DateTime values, with no logic of its own; sqlite-net maps
 * each public property to a column, with Id as the primary key.
 */
using System;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// The app's settings from the web service; a single row with Id "0".
	/// </summary>
	public class Configuration : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string BottomBarColour { get; set; }
		public string TopBarColour { get; set; }
		public string TopBarTextColour { get; set; }
		public string ButtonColour { get; set; }
		public string ButtonPressedColour { get; set; }
		/// <summary>
		/// Stored as float, so a coordinate keeps only about seven significant digits.
		/// </summary>
		public float CenterLatitude { get; set; }
		public float CenterLongitude { get; set; }
		public int CenterRadiusMiles { get; set; }
		public string ImageUrl { get; set; }
		public string MediaURl { get; set; }
		public string LogoUrl { get; set; }
		public string LoadingUrl { get; set; }
		public string PinShadowUrl { get; set; }
		public DateTime LoadAllDate { get; set; }
		public DateTime LoadAreasDate { get; set; }
		public DateTime LoadFiltersDate { get; set; }
		public DateTime LoadTownsDate { get; set; }
	}
}
