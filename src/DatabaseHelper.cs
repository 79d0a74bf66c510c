/*
 * Opens one SQLite connection to aroundme.db in the app's files folder on first use, creates every
 * mapped table, and gives that same connection to all callers.
 */
using System.IO;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// Opens the app's database in its files folder and creates the tables; one connection is
	/// shared, so making it twice is harmless.
	/// </summary>
	public class DatabaseHelper
	{
		private static readonly object _locker = new object();
		private static SQLiteConnection _connection;

		public DatabaseHelper ()
		{
			// Reading the property builds the connection and tables at once; the value is
			// discarded.
			_ = Connection;
		}

		public static SQLiteConnection Connection {
			get {
				// The lock stops two threads from both seeing null and opening two connections.
				lock (_locker) {
					if (_connection == null) {
						string path = Path.Combine (Android.App.Application.Context.FilesDir.AbsolutePath, "aroundme.db");
						var db = new SQLiteConnection (path);
						db.CreateTable<Configuration> ();
						db.CreateTable<Entry> ();
						db.CreateTable<EntryDetail> ();
						db.CreateTable<EntryImage> ();
						db.CreateTable<Area> ();
						db.CreateTable<Town> ();
						db.CreateTable<Filter> ();
						db.CreateTable<FilterSub> ();
						db.CreateTable<HomeSlider> ();
						db.CreateTable<HomeSlider_FilterSub> ();
						db.CreateTable<Entry_FilterSub> ();
						db.CreateTable<Entry_Area> ();
						db.CreateTable<Event> ();
						db.CreateTable<EventDates> ();
						db.CreateTable<Event_FilterSub> ();
						db.CreateTable<EventDetail> ();
						// Set only after every table is created, so if a CreateTable throws it
						// stays null and the next read tries again.
						_connection = db;
					}
					return _connection;
				}
			}
		}
	}
}
