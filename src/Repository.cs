/*
 * Thin static wrappers over the sqlite-net connection that DatabaseHelper.Connection gives, read
 * again on each call. Reads end in ToList, so each query runs at once and enumerating the result
 * later does not touch the database. Writes return the affected row count from sqlite-net, and the
 * three transaction methods are meant to be used as Begin followed by Commit or Rollback on that
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;

namespace AroundMe
{
	/// <summary>
	/// Static access to the tables over the one connection of DatabaseHelper. Lists are returned
	/// as List so callers may clear them.
	/// </summary>
	public static class Repository
	{
		private static SQLiteConnection Db {
			get { return DatabaseHelper.Connection; }
		}

		public static IList<T> GetAll<T> () where T : class, IEntity, new()
		{
			return Db.Table<T> ().ToList ();
		}

		public static IList<T> GetAllOrdered<T, TKey> (Expression<Func<T, TKey>> order) where T : class, IEntity, new()
		{
			return Db.Table<T> ().OrderBy (order).ToList ();
		}

		public static IEnumerable<T> Where<T> (Expression<Func<T, bool>> predicate) where T : class, IEntity, new()
		{
			// sqlite-net turns the expression into SQL, so the predicate may only use members and
			// operations it can map to columns, or it throws.
			return Db.Table<T> ().Where (predicate).ToList ();
		}

		public static T GetById<T> (string id) where T : class, IEntity, new()
		{
			// Find returns null when no row has this key, unlike Get, which throws.
			return Db.Find<T> (id);
		}

		public static IList<string> GetIds<T> () where T : class, IEntity, new()
		{
			// Loads whole rows, then keeps only their keys.
			return GetAll<T> ().Select (e => e.Id).ToList ();
		}

		public static IList<string> GetIdsWhere<T> (Expression<Func<T, bool>> predicate) where T : class, IEntity, new()
		{
			return Where (predicate).Select (e => e.Id).ToList ();
		}

		public static IList<T> QueryDb<T> (string sql, params object[] args) where T : class, IEntity, new()
		{
			return Db.Query<T> (sql, args);
		}

		public static int NonQuery (string sql, params object[] args)
		{
			return Db.Execute (sql, args);
		}

		public static int Count<T> () where T : class, IEntity, new()
		{
			return Db.Table<T> ().Count ();
		}

		public static int CountTable<T> () where T : class, IEntity, new()
		{
			return Count<T> ();
		}

		public static int InsertItem<T> (T item) where T : class, IEntity, new()
		{
			return Db.Insert (item);
		}

		public static int UpdateItem<T> (T item) where T : class, IEntity, new()
		{
			return Db.Update (item);
		}

		public static int Delete<T> () where T : class, IEntity, new()
		{
			// Removes every row of the table mapped to T and returns how many went.
			return Db.DeleteAll<T> ();
		}

		public static int DeleteById<T> (string id) where T : class, IEntity, new()
		{
			return Db.Delete<T> (id);
		}

		public static void BeginDbTransaction ()
		{
			Db.BeginTransaction ();
		}

		public static void CommitDbTransaction ()
		{
			Db.Commit ();
		}

		public static void RollBackDbTransaction ()
		{
			Db.Rollback ();
		}
	}
}
