using System;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// The longer description and contacts of an entry, under the entry's Id.
	/// </summary>
	public class EntryDetail : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Text { get; set; }
		public string BookUrl { get; set; }
		public string WebUrl { get; set; }
		public string Phone { get; set; }
		public DateTime ExpirationDate { get; set; }
	}
}
