namespace AroundMe
{
	/// <summary>
	/// A stored row, keyed by its string Id.
	/// </summary>
	public interface IEntity
	{
		string Id { get; set; }
	}
}
