/*
 * A stored area row keyed by string Id; ToString returns Name, so displaying the object shows its
 * name.
 */
using System;
using SQLite;

namespace AroundMe
{
	public class Area : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		public int Priority { get; set; }
		public DateTime ExpirationDate { get; set; }

		public override string ToString ()
		{
			return Name;
		}
	}
}
