// Stand-in of the Android host (Mono.Android) for the AroundMe app: progress and seek bars.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	/// <summary>
	/// Progress is a whole number held between 0 and Max, and a change reaches a SeekBar's listener
	/// through OnProgressRefresh. Nothing is drawn.
	/// </summary>
	public class ProgressBar : Android.Views.View
	{
		int progress, max = 100;

		public ProgressBar (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			int v;
			if (int.TryParse (Attr (attrs, "max"), out v))
				max = v;
		}

		public int Max {
			get { return max; }
			set {
				max = value < 0 ? 0 : value;
				if (progress > max)
					Progress = max;
			}
		}

		public int Progress {
			get { return progress; }
			set { SetProgress (value, false); }
		}

		int Clamp (int value)
		{
			return value < 0 ? 0 : value > max ? max : value;
		}

		internal void SetProgress (int value, bool fromUser)
		{
			value = Clamp (value);
			if (value == progress)
				return;
			progress = value;
			OnProgressRefresh (fromUser);
		}

		internal virtual void OnProgressRefresh (bool fromUser)
		{
		}

		protected internal override string DescribeDetails ()
		{
			return "progress=" + progress + "/" + max;
		}
	}

	public class SeekBar : ProgressBar
	{
		IOnSeekBarChangeListener listener;

		public SeekBar (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public void SetOnSeekBarChangeListener (IOnSeekBarChangeListener l)
		{
			listener = l;
		}

		internal override void OnProgressRefresh (bool fromUser)
		{
			if (listener != null)
				listener.OnProgressChanged (this, Progress, fromUser);
		}

		// The device's seek command: the user drags the thumb to a value.
		public void SeekByUser (int progress)
		{
			if (listener != null)
				listener.OnStartTrackingTouch (this);
			SetProgress (progress, true);
			if (listener != null)
				listener.OnStopTrackingTouch (this);
		}

		public interface IOnSeekBarChangeListener
		{
			void OnProgressChanged (SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch (SeekBar seekBar);
			void OnStopTrackingTouch (SeekBar seekBar);
		}
	}
}
