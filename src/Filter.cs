using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// A category of filter subs; Active is kept locally and never downloaded.
	/// </summary>
	public class Filter : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		public int Priority { get; set; }
		public DateTime ExpirationDate { get; set; }
		public bool Active { get; set; }

		public IList<FilterSub> FilterSubs {
			get { return Repository.Where<FilterSub> (fs => fs.FilterId == Id).OrderBy (fs => fs.Priority).ToList (); }
		}

		public void Save ()
		{
			Repository.UpdateItem (this);
		}
	}
}
