using System;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// A sub-category that entries and events are linked to; Active is kept locally.
	/// </summary>
	public class FilterSub : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		public string FilterId { get; set; }
		public int Priority { get; set; }
		public string pinUrl { get; set; }
		public string BlobUrl { get; set; }
		public DateTime ExpirationDate { get; set; }
		public bool Active { get; set; }

		public void Save ()
		{
			Repository.UpdateItem (this);
		}
	}
}
