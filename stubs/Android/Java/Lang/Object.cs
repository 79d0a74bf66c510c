// Stand-in of the Android host (Mono.Android) for the AroundMe app: the base of every host object.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		// A boxed int or string when the object came from an implicit conversion.
		object boxed;

		public Object ()
		{
		}

		public IntPtr Handle { get { return (IntPtr)System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode (this); } }

		// Disposing releases nothing: a disposed view, drawable or point stays usable, as the app expects.
		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
		}

		public override string ToString ()
		{
			return boxed != null ? boxed.ToString () : base.ToString ();
		}

		public override bool Equals (object obj)
		{
			var o = obj as Object;
			if (boxed != null && o != null)
				return boxed.Equals (o.boxed);
			return base.Equals (obj);
		}

		public override int GetHashCode ()
		{
			return boxed != null ? boxed.GetHashCode () : base.GetHashCode ();
		}

		public static implicit operator Object (int value) { return new Object { boxed = value }; }
		public static implicit operator Object (string value) { return value == null ? null : new Object { boxed = value }; }

		public static explicit operator int (Object value) { return Convert.ToInt32 (Unbox (value)); }
		public static explicit operator string (Object value) { return value == null ? null : value.ToString (); }

		static object Unbox (Object value)
		{
			if (value == null)
				throw new NullReferenceException ();
			if (value.boxed == null)
				throw new InvalidCastException ();
			return value.boxed;
		}
	}

	public sealed class Boolean : Object
	{
	}

	public class Throwable : Exception
	{
		public Throwable (string message, Exception inner) : base (message, inner)
		{
		}
	}
}

namespace Java.Lang
{
	public class IllegalStateException : Throwable
	{
		public IllegalStateException (string message) : base (message, null)
		{
		}
	}
}
