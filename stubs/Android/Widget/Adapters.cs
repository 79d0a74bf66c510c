// Stand-in of the Android host (Mono.Android) for the AroundMe app: adapters that feed list, gallery and spinner rows.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Adapters hand rows to adapter views. A BaseAdapter keeps observer callbacks, and
	/// NotifyDataSetChanged runs them so the views rebuild their rows.
	/// </summary>
	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem (int position);
		long GetItemId (int position);
		View GetView (int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public interface ISpinnerAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<Action> observers = new List<Action> ();

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem (int position);
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);

		// The adapter views showing this adapter ask it again for its rows.
		public virtual void NotifyDataSetChanged ()
		{
			List<Action> copy;
			lock (observers)
				copy = new List<Action> (observers);
			foreach (var o in copy)
				o ();
		}

		internal void RegisterObserver (Action observer)
		{
			lock (observers)
				observers.Add (observer);
		}

		internal void UnregisterObserver (Action observer)
		{
			lock (observers)
				observers.Remove (observer);
		}

		internal static Java.Lang.Object ToJava (object item)
		{
			if (item is string)
				return (string)item;
			if (item is int)
				return (int)item;
			return item as Java.Lang.Object;
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this [int position] { get; }

		public override Java.Lang.Object GetItem (int position)
		{
			return ToJava (this [position]);
		}
	}

	public abstract class ArrayAdapter : BaseAdapter
	{
		public override Java.Lang.Object GetItem (int position)
		{
			return ToJava (ItemAt (position));
		}

		internal abstract object ItemAt (int position);
	}

	// Rows are the item layout (a TextView) showing each object's ToString().
	public class ArrayAdapter<T> : ArrayAdapter
	{
		readonly Context context;
		readonly int resource;
		readonly List<T> objects;

		public ArrayAdapter (Context context, int textViewResourceId) : this (context, textViewResourceId, new T [0])
		{
		}

		public ArrayAdapter (Context context, int textViewResourceId, T[] objects)
		{
			this.context = context;
			resource = textViewResourceId;
			this.objects = new List<T> (objects);
		}

		public override int Count { get { lock (objects) return objects.Count; } }

		public void Add (T item)
		{
			lock (objects)
				objects.Add (item);
			NotifyDataSetChanged ();
		}

		public new T GetItem (int position)
		{
			lock (objects)
				return objects [position];
		}

		internal override object ItemAt (int position)
		{
			return GetItem (position);
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// If the layout's root is not a TextView, this throws InvalidCastException; Android's
			// ArrayAdapter throws IllegalStateException in that case.
			var view = (TextView)(convertView ?? LayoutInflater.From (context).Inflate (resource, parent, false));
			object item = GetItem (position);
			view.Text = item == null ? "" : item.ToString ();
			return view;
		}
	}
}
