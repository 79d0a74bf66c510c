using System;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// One date on which an event is held.
	/// </summary>
	public class EventDates : IEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string EventId { get; set; }
		public DateTime EventStart { get; set; }
		public DateTime EventEnd { get; set; }
		public string EventTimes { get; set; }

		public Event Event {
			get { return Repository.GetById<Event> (EventId); }
		}
	}
}
