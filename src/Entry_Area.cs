/*
 * Row type linking an entry to an area by string ids.
 */
using SQLite;

namespace AroundMe
{
	public class Entry_Area: IEntity
	{
		public Entry_Area ()
		{
		}
		[PrimaryKey]
		public string Id { get; set; }
		public string EntryId { get; set; }
		public string AreaId { get; set; }
	}
}
