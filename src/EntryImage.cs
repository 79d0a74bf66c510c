using SQLite;

namespace AroundMe
{
	/// <summary>
	/// An image of an entry: FileType "B" is the list thumbnail, "D" a detail image.
	/// </summary>
	public class EntryImage : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string EntryId { get; set; }
		public string Url { get; set; }
		public int Priority { get; set; }
		public string FileType { get; set; }
	}
}
