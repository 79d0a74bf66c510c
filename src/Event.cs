using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// An event held at an entry (its venue).
	/// </summary>
	public class Event : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		public DateTime LastUpdate { get; set; }
		public string ShortNotes { get; set; }
		public string BookURL { get; set; }
		public string WebURL { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string EntryID { get; set; }

		private Entry _entry;

		// Kept once read, so a change made through it (the venue's favourite star) is the one saved.
		public Entry Entry {
			get { return _entry ?? (_entry = Repository.GetById<Entry> (EntryID)); }
		}

		public IEnumerable<EventDetail> Details {
			get { return Repository.Where<EventDetail> (d => d.EventId == Id).OrderBy (d => d.Priority); }
		}
	}
}
