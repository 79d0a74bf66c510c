// Stand-in of the Android host (Mono.Android) for the AroundMe app: a touch event.
namespace Android.Views
{
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		public MotionEventActions Action { get; private set; }
		public long EventTime { get; private set; }
		public float X { get; private set; }
		public float Y { get; private set; }

		public static MotionEvent Obtain (long eventTime, MotionEventActions action, float x, float y)
		{
			return new MotionEvent { EventTime = eventTime, Action = action, X = x, Y = y };
		}

		public float GetX ()
		{
			return X;
		}

		public float GetY ()
		{
			return Y;
		}
	}
}
