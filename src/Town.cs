using SQLite;

namespace AroundMe
{
	public class Town : IEntity
	{
		/// <summary>
		/// Repository.GetById and DeleteById find a town by this key.
		/// </summary>
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		public float Latitude { get; set; }
		public float Longitude { get; set; }

		public override string ToString ()
		{
			return Name;
		}
	}
}
