/*
 * Join row tying a home slider to a filter sub, read by SetFilterSubsActive.
 */
using SQLite;

namespace AroundMe
{
	public class HomeSlider_FilterSub : IEntity
	{
		public HomeSlider_FilterSub ()
		{
		}
		[PrimaryKey]
		public string Id { get; set; }
		public string HomeSliderId { get; set; }
		public string FilterSubId { get; set; }
	}
}
