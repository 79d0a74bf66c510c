// Stand-in of the Android host (Mono.Android) for the AroundMe app: list, gallery and spinner views that build their rows through an adapter.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Adapter views rebuild every row in a posted refresh, asking the adapter for each position
	/// and passing the old child at the same index as the view to reuse, rather than building only
	/// the visible rows as Android does. A BaseAdapter's change notice, a new adapter or a new
	/// selection requests that refresh, and ItemSelected fires from it when the selection moves.
	/// </summary>
	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;

		IAdapter adapter;
		readonly Action observer;
		bool refreshPending;
		int selected = InvalidPosition, reported = InvalidPosition;

		protected AdapterView (Context context) : base (context)
		{
			observer = RequestRefresh;
		}

		protected AdapterView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			observer = RequestRefresh;
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal IAdapter RawAdapter {
			get { return adapter; }
			set {
				var old = adapter as BaseAdapter;
				if (old != null)
					old.UnregisterObserver (observer);
				adapter = value;
				var b = value as BaseAdapter;
				if (b != null)
					b.RegisterObserver (observer);
				selected = value != null && value.Count > 0 ? 0 : InvalidPosition;
				reported = InvalidPosition;
				RemoveAllViews ();
				RequestRefresh ();
			}
		}

		public int SelectedItemPosition { get { return selected; } }

		// Selects a row; the ItemSelected listener hears it after the next layout. A position out of range is ignored.
		public void SetSelection (int position)
		{
			if (adapter == null || position < 0 || position >= adapter.Count)
				return;
			selected = position;
			RequestRefresh ();
		}

		// The layout pass (posted, as Android lays out on its next frame): asks the adapter for every row again.
		void RequestRefresh ()
		{
			lock (this) {
				if (refreshPending)
					return;
				refreshPending = true;
			}
			Device.Post (Refresh);
		}

		internal void Refresh ()
		{
			lock (this)
				refreshPending = false;
			var a = adapter;
			if (a == null)
				return;
			var old = Children;
			RemoveAllViews ();
			int count = a.Count;
			for (int i = 0; i < count; i++) {
				var row = a.GetView (i, i < old.Count ? old [i] : null, this);
				if (row.Parent != null)
					row.Parent.RemoveView (row);
				AddView (row);
			}
			if (selected >= count || (selected == InvalidPosition && count > 0))
				selected = count > 0 ? System.Math.Min (System.Math.Max (selected, 0), count - 1) : InvalidPosition;
			if (selected != reported && selected != InvalidPosition) {
				reported = selected;
				OnItemSelected (selected);
			}
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams (int width, int height)
		{
			return new ViewGroup.LayoutParams (MatchParent (width), height);
		}

		protected internal override string DescribeDetails ()
		{
			return this is ListView ? "rows=" + ChildCount : "selected=" + selected + " of " + ChildCount;
		}

		static int MatchParent (int width)
		{
			return width == ViewGroup.LayoutParams.WrapContent ? ViewGroup.LayoutParams.MatchParent : width;
		}

		// The device's item command: a click on a row.
		public void PerformItemClick (int position)
		{
			var h = ItemClick;
			if (h != null)
				h (this, new ItemClickEventArgs (position));
		}

		// The device's select command.
		public void Select (int position)
		{
			SetSelection (position);
			Refresh ();
		}

		void OnItemSelected (int position)
		{
			var h = ItemSelected;
			if (h != null)
				h (this, new ItemSelectedEventArgs (position));
		}

		public class ItemClickEventArgs : EventArgs
		{
			internal ItemClickEventArgs (int position)
			{
				Position = position;
			}

			public int Position { get; private set; }
		}

		// The same position, for a selection.
		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			internal ItemSelectedEventArgs (int position) : base (position)
			{
			}
		}
	}

	public class ListView : AdapterView
	{
		public ListView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public IListAdapter Adapter {
			get { return (IListAdapter)RawAdapter; }
			set { RawAdapter = value; }
		}

		// Rebuilds the rows from the adapter.
		public void InvalidateViews ()
		{
			Device.RunOnUi (Refresh);
		}
	}

	public class Spinner : AdapterView
	{
		public Spinner (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public ISpinnerAdapter Adapter {
			get { return (ISpinnerAdapter)RawAdapter; }
			set { RawAdapter = value; }
		}

		// A spinner shows its selected row only.
		public override void Describe (List<string> lines, string indent)
		{
			var rows = Children;
			lines.Add (DescribeLine (indent));
			if (SelectedItemPosition >= 0 && SelectedItemPosition < rows.Count)
				rows [SelectedItemPosition].Describe (lines, indent + "  ");
		}
	}

	public class Gallery : AdapterView
	{
		MotionEvent down;

		public Gallery (Context context) : base (context)
		{
		}

		public Gallery (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public ISpinnerAdapter Adapter {
			get { return (ISpinnerAdapter)RawAdapter; }
			set { RawAdapter = value; }
		}

		// A horizontal fling moves the selection one slide the other way.
		public virtual bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			if (velocityX != 0)
				Select (SelectedItemPosition + (velocityX < 0 ? 1 : -1));
			return true;
		}

		public override bool OnTouchEvent (MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
				down = e;
			else if (e.Action == MotionEventActions.Up && down != null) {
				// A drag longer than 20 dp on either axis counts as a fling here, not judged by
				// velocity. Its velocity is pixels per second from down to up, with the elapsed
				// time taken as at least 1 ms.
				float seconds = Math.Max (1, e.EventTime - down.EventTime) / 1000f;
				float dx = e.X - down.X, dy = e.Y - down.Y;
				if (Math.Abs (dx) > 20 * Device.Density || Math.Abs (dy) > 20 * Device.Density)
					OnFling (down, e, dx / seconds, dy / seconds);
				down = null;
			}
			return true;
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height)
			{
			}
		}

		protected internal override bool CheckLayoutParams (ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected internal override ViewGroup.LayoutParams GenerateLayoutParams (int width, int height)
		{
			return new LayoutParams (width, height);
		}
	}
}
