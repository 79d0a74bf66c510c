using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// A place. Its pin, images and detail are read from the rows that share its Id.
	/// </summary>
	public class Entry : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		public float Latitude { get; set; }
		public float Longitude { get; set; }
		public DateTime Updated { get; set; }
		public string ShortNotes { get; set; }
		public DateTime ExpirationDate { get; set; }
		public bool Favourite { get; set; }

		/// <summary>
		/// Miles from the search origin, set by the search; not stored.
		/// </summary>
		[Ignore]
		public float Distance { get; set; }

		/// <summary>
		/// The pin of the entry's filter sub.
		/// </summary>
		public string PinImageUrl {
			get {
				return Repository.QueryDb<FilterSub> ("SELECT filtersub.* FROM filtersub INNER JOIN entry_filtersub ON filtersub.id = entry_filtersub.filtersubid WHERE entry_filtersub.entryid = ? ORDER BY filtersub.priority", Id)
					.Select (fs => fs.pinUrl).FirstOrDefault (url => !string.IsNullOrEmpty (url));
			}
		}

		/// <summary>
		/// The entry's thumbnail, its first "B" image.
		/// </summary>
		public string ListImageUrl {
			get { return ImageUrls ("B").FirstOrDefault () ?? string.Empty; }
		}

		/// <summary>
		/// The entry's "D" images, for the detail gallery.
		/// </summary>
		public IList<string> DetailImages {
			get { return ImageUrls ("D"); }
		}

		public EntryDetail Detail {
			get { return Repository.GetById<EntryDetail> (Id); }
		}

		public void Save ()
		{
			Repository.UpdateItem (this);
		}

		private IList<string> ImageUrls (string fileType)
		{
			return Repository.Where<EntryImage> (i => i.EntryId == Id && i.FileType == fileType).OrderBy (i => i.Priority).Select (i => i.Url).ToList ();
		}
	}
}
