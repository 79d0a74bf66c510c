/*
 * Holds one home slider row and lets it drive the active flags in the filter and filtersub tables,
 * based on the homeslider_filtersub rows that carry this slider's Id.
 */
using System;
using SQLite;
using System.Linq;

namespace AroundMe
{
	public class HomeSlider : IEntity
	{
		public HomeSlider ()
		{
		}
		[PrimaryKey]
		public string Id { get; set; }
		public string SliderTitle { get; set; }
		public string AboutText { get; set; }
		public string AboutUrl { get; set; }
		public string AboutImageUrl { get; set; }
		public int Miles { get; set; }
		public string Type { get; set; }
		public string Url { get; set; }
		public DateTime Updated { get; set; }
		public DateTime ExpirationDate { get; set; }
		public string TownId { get; set; }
		public string AreaId { get; set; }
		public int Priority { get; set; }
		public bool ShowStats { get; set; }
		public string ExtraText { get; set; }

		/// <summary>
		/// If any filter subs are linked, every filter and filtersub is deactivated and only the
		/// linked filtersubs are turned back on; with no links, everything is activated.
		/// </summary>
		public void SetFilterSubsActive ()
		{
			var hsfsCount = Repository.Where<HomeSlider_FilterSub> (hsfs => hsfs.HomeSliderId == Id).Count ();
			if (hsfsCount > 0) {
				Repository.NonQuery ("UPDATE filter set active = 0", string.Empty);
				Repository.NonQuery ("UPDATE filtersub set active = 0", string.Empty);
				// Must run after the blanket resets above, or they would clear it again.
				Repository.NonQuery (" UPDATE filtersub set active = 1 WHERE  id IN (SELECT filtersubid FROM homeslider_filtersub where homesliderid = ?)", Id);
			} else {
				Repository.NonQuery ("UPDATE filter set active = 1", string.Empty);
				Repository.NonQuery ("UPDATE filtersub set active = 1", string.Empty);

			}
		}
	}
}
