/*
 * Row type linking an entry to a filter sub by ids.
 */
using SQLite;

namespace AroundMe
{
	public class Entry_FilterSub: IEntity
	{
		public Entry_FilterSub ()
		{
		}
		[PrimaryKey]
		public string Id { get; set; }
		public string EntryId { get; set; }
		public string FilterSubId { get; set; }
	}
}
