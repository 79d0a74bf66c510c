/*
 * Stored row that pairs an EventId with a FilterSubId, keyed in SQLite by its own string Id.
 */
namespace AroundMe
{
    public class Event_FilterSub :IEntity
    {
        public Event_FilterSub() { }  
      
        [SQLite.PrimaryKey]
        public string Id { get; set; }   

        public string EventId { get; set; } 
         
        public string FilterSubId { get; set; }          
    }
}
