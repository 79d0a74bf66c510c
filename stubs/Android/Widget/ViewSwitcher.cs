// Stand-in of the Android host (Mono.Android) for the AroundMe app: a container showing one child at a time.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ViewSwitcher : FrameLayout
	{
		int displayed;

		public ViewSwitcher (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public View CurrentView { get { return GetChildAt (displayed); } }

		public void ShowNext ()
		{
			displayed = ChildCount == 0 ? 0 : (displayed + 1) % ChildCount;
		}

		// Only the child on show can be seen.
		public override void Describe (List<string> lines, string indent)
		{
			lines.Add (DescribeLine (indent));
			var current = CurrentView;
			if (current != null && current.Visibility == ViewStates.Visible)
				current.Describe (lines, indent + "  ");
		}
	}
}
