// Stand-in of the Android host (Mono.Android) for the AroundMe app: dialogs that the device prints and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.App
{
	public class Dialog : Java.Lang.Object
	{
		/// <summary>
		/// The context is ignored and no window is made; Android's Dialog needs a thread with a
		/// Looper and throws on any other, while this stub can be built and shown from any thread.
		/// </summary>
		public Dialog (Context context)
		{
		}
		public bool IsShowing { get; private set; }

		/// <summary>
		/// Nothing is drawn. Showing only adds the dialog to Device.Dialogs and prints its
		/// description, where Android puts a window on the screen.
		/// </summary>
		public void Show ()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			lock (Device.Dialogs)
				Device.Dialogs.Add (this);
			Device.Print ("DIALOG: " + Describe ());
		}

		public void Dismiss ()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			lock (Device.Dialogs)
				Device.Dialogs.Remove (this);
		}

		// What the device shows of the dialog.
		public virtual string Describe ()
		{
			return GetType ().Name;
		}

		// The device presses a button (by its name or text); false when the dialog has no such button.
		public virtual bool Answer (string button)
		{
			if (button != "cancel")
				return false;
			Dismiss ();
			return true;
		}
	}

	public class AlertDialog : Dialog
	{
		internal string title, message;
		// "positive" or "negative" -> text and handler.
		internal readonly List<Tuple<string, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<string, string, EventHandler<DialogClickEventArgs>>> ();

		protected AlertDialog (Context context) : base (context)
		{
		}

		public void SetMessage (string message)
		{
			this.message = message;
		}

		// "title | message | buttons".
		public override string Describe ()
		{
			return string.Format ("{0} | {1} | {2}", title, message, string.Join (", ", buttons.Select (b => b.Item1 + "=" + b.Item2)));
		}

		public override bool Answer (string button)
		{
			var b = buttons.FirstOrDefault (x => x.Item1 == button || string.Equals (x.Item2, button, StringComparison.OrdinalIgnoreCase));
			if (b == null)
				return base.Answer (button);
			Dismiss ();
			if (b.Item3 != null)
				b.Item3 (this, new DialogClickEventArgs ());
			return true;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title, message;
			readonly List<Tuple<string, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<string, string, EventHandler<DialogClickEventArgs>>> ();

			public Builder (Context context)
			{
				this.context = context;
			}

			public Builder SetTitle (string title)
			{
				this.title = title;
				return this;
			}

			public Builder SetMessage (string message)
			{
				this.message = message;
				return this;
			}

			public Builder SetPositiveButton (int textId, EventHandler<DialogClickEventArgs> handler)
			{
				buttons.Add (Tuple.Create ("positive", context.Resources.GetString (textId), handler));
				return this;
			}

			public AlertDialog Show ()
			{
				var d = new AlertDialog (context) { title = title, message = message };
				d.buttons.AddRange (buttons);
				d.Show ();
				return d;
			}
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		internal DialogClickEventArgs ()
		{
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog (Context context) : base (context)
		{
		}

		public bool Indeterminate { get; set; }
	}

	// The device's date command sets its date; "dialog ok" (or "set") keeps the date it shows.
	public class DatePickerDialog : AlertDialog
	{
		readonly EventHandler<DateSetEventArgs> callBack;
		int year, month, day;

		public DatePickerDialog (Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base (context)
		{
			this.callBack = callBack;
			UpdateDate (year, monthOfYear, dayOfMonth);
			buttons.Add (Tuple.Create<string, string, EventHandler<DialogClickEventArgs>> ("positive", "Set", (s, e) => callBack (this, new DateSetEventArgs (this.year, this.month, this.day))));
			buttons.Add (Tuple.Create<string, string, EventHandler<DialogClickEventArgs>> ("negative", "Cancel", null));
		}

		public void UpdateDate (int year, int monthOfYear, int dayOfMonth)
		{
			this.year = year;
			month = monthOfYear;
			day = dayOfMonth;
			title = string.Format ("{0:D4}-{1:D2}-{2:D2}", year, month + 1, day);
		}

		public class DateSetEventArgs : EventArgs
		{
			internal DateSetEventArgs (int year, int monthOfYear, int dayOfMonth)
			{
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; private set; }
			public int MonthOfYear { get; private set; }
			public int DayOfMonth { get; private set; }
			public DateTime Date { get { return new DateTime (Year, MonthOfYear + 1, DayOfMonth); } }
		}
	}
}
