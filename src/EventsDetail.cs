/*
 * Shows one event's details in a WebView and wires the action buttons around it. OnCreate reads
 * the event and date ids from the launching intent and loads both records through Repository. It
 * builds an HTML page from the event's name and detail sections, then attaches handlers that dial,
 * browse, open maps, compose mail, toggle the favourite, open the calendar editor or close the
 * screen. SetColors tints the controls from the provider's current configuration and needs both
 * button arrays filled first.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Util;
using System;

namespace AroundMe
{
    [Activity(Label = "EventsDetail")]
    public class EventsDetail : Activity
    {
        private DataProvider _dp;
        /// <summary>
        /// Text buttons that SetColors gives both a background tint and a text colour; the array
        /// must be filled before SetColors runs.
        /// </summary>
        private Button[] _buttons;
        private ImageButton[] _imageButtons;
        /// <summary>
        /// Key of the EventDates record; its start and end are copied into the two fields below and
        /// later handed to AddToCalendar.
        /// </summary>
        private string _dateId;
        private DateTime _startDate;
        private DateTime _endDate;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // lock phone if running on tablet / large device
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            }
            // RequestWindowFeature has to run before SetContentView; Android rejects window
            // features requested after the content is set.
            this.RequestWindowFeature(WindowFeatures.NoTitle);  // hide title bar

            SetContentView(Resource.Layout.EntryDetailView);

            _dp = DataProvider.GetInstance();

            // Both ids come from the starting intent's extras, so any caller must put EventId and
            // EventDate there; Intent.Extras is null when no extras were supplied.
            string evId = Intent.Extras.GetString("EventId");
            _dateId = Intent.Extras.GetString("EventDate");

            var dates = Repository.GetById<EventDates>(_dateId);
            _startDate = dates.EventStart;
            _endDate = dates.EventEnd;


            Event ev = Repository.GetById<Event>(evId);

            // The page body is the event name as a top heading, then each detail section in list
            // order; a section named "Times" with detail "<p>9am</p>" adds
            // "<h2>Times</h2><p>9am</p>".
            string body = string.Format("<h1>{0}</h1>", ev.Name);

            foreach (EventDetail ed in ev.Details)
            {

                // Only an exactly empty name drops the heading; a null name is not equal to
                // string.Empty and yields an empty h2 element.
                if (ed.SectionName == string.Empty)
                {
                    body += ed.SectionDetail;
                }
                else
                {
                    body += string.Format("<h2>{0}</h2>{1}", ed.SectionName, ed.SectionDetail);
                }
            }

            // The stylesheet is the top bar colour placed between two fixed fragments, so page
            // styling follows the configured theme.
            string css = Constants.webStyles + _dp.CurrentConfiguration.TopBarColour + Constants.webStylesEnd;

            string html = string.Format(Constants.webTemplateFormatString, css, body);

            WebView wv = FindViewById<WebView>(Resource.Id.webView1);
            Button bookNowButton = FindViewById<Button>(Resource.Id.btnBookNow);
            wv.LoadDataWithBaseURL("fake://blah.com", html, "text/html", "utf-8", "");

            bookNowButton.Click += (sender, e) =>
            {
                // Book Now opens ItemDetail for the entry this event belongs to, passing its
                // EntryId.
                Intent intent = new Intent(this, typeof(ItemDetail));
                intent.PutExtra("EntryId", ev.EntryID);
                StartActivity(intent);
            };

            // wire up buttons

            var btnWebGo = FindViewById<Button>(Resource.Id.btnWebsiteGo);
            var btnPhone = FindViewById<ImageButton>(Resource.Id.btnPhone);
            var btnWebsiteShortcut = FindViewById<ImageButton>(Resource.Id.btnWebsite);
            var btnShare = FindViewById<ImageButton>(Resource.Id.btnShare);
            var ivFavourite = FindViewById<ImageView>(Resource.Id.imgEntryFavourite);

            var btnAddToCalendar = FindViewById<Button>(Resource.Id.btnAddToCal);
            var btnBackToResults = FindViewById<Button>(Resource.Id.btnBackto);

            // The fields are null on a new activity instance, so the arrays are built here once,
            // before SetColors reads them.
            if (_buttons == null)
            {
                _buttons = new Button[] { btnBackToResults, btnWebGo };
            }
            if (_imageButtons == null)
            {
                _imageButtons = new ImageButton[] { btnPhone, btnWebsiteShortcut, btnShare };
            }

            SetColors();

            // The phone button works only when the entry detail has a number, and is disabled
            // otherwise; ActionDial opens the dialer with the number filled in rather than placing
            // the call.
            if (!String.IsNullOrEmpty(ev.Entry.Detail?.Phone))
            {
                btnPhone.Click += (sender, e) =>
                {
                    var call = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(String.Format("tel:{0}", ev.Entry.Detail.Phone)));
                    StartActivity(call);
                };
            }
            else
            {
                btnPhone.Enabled = false;
            }

            string myUrl;
            // A booking URL wins over the website URL; with no detail object both fall to null and
            // the web button is disabled.
            if (!String.IsNullOrEmpty(ev.Entry.Detail?.BookUrl))
            {
                myUrl = ev.Entry.Detail.BookUrl;
            }
            else
            {
                myUrl = ev.Entry.Detail?.WebUrl;
            }

            if (string.IsNullOrEmpty(myUrl))
            {
                btnWebGo.Enabled = false;
            }
            else
            {

                if (myUrl.ToLower().IndexOf("http://") == -1 && myUrl.ToLower().IndexOf("https://") == -1)
                {
                    myUrl = String.Format("http://{0}", myUrl);
                }

                btnWebGo.Click += (sender, e) =>
                {
                    var uri = Android.Net.Uri.Parse(myUrl);
                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(uri);
                    StartActivity(intent);
                };
            }

            btnShare.Click += (sender, e) =>
            {
                // Invariant culture keeps a dot as the decimal separator; under a comma locale
                // 51.5 would print as "51,5" and break the comma between latitude and longitude.
                string location = String.Format(System.Globalization.CultureInfo.InvariantCulture, "http://maps.google.com/?daddr={0},{1}", ev.Entry.Latitude, ev.Entry.Longitude);
                var uri = Android.Net.Uri.Parse(location);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            };

            btnWebsiteShortcut.Click += (sender, e) =>
            {
                string tSubj = "{0} looks like a good place to {1}";
                string tBody = "This looks like a good place to {0}, '{1}' \nWeb: {2} \nTel: {3}";
                // The purpose word is "visit" when the entry Id contains a "v" in any case and
                // position, otherwise "stay".
                string tPurpose = ev.Entry.Id.ToLower().IndexOf("v") > -1 ? "visit" : "stay";
                // Ampersands in the name are replaced with "and"; subject and body are then encoded,
                // so no reserved character in them splits the mailto query string.
                string subj = String.Format(tSubj, ev.Entry.Name.Replace("&", "and"), tPurpose);
                string body = String.Format(tBody, tPurpose, ev.Entry.Name.Replace("&", "and"), (string.IsNullOrEmpty(myUrl) ? "n/a" : myUrl), ev.Entry.Detail?.Phone);
                var uri = Android.Net.Uri.Parse(string.Format("mailto:?subject={0}&body={1}", Uri.EscapeDataString(subj), Uri.EscapeDataString(body)));
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            };

            // Only the full star is set here; a non-favourite keeps the layout's image until
            // toggled.
            if (ev.Entry.Favourite)
            {
                ivFavourite.SetImageResource(Resource.Drawable.favourite_star_full);
            }

            ivFavourite.Click += (sender, e) =>
            {
                ev.Entry.Favourite = !ev.Entry.Favourite;
                ev.Entry.Save();
                if (ev.Entry.Favourite)
                {
                    ivFavourite.SetImageResource(Resource.Drawable.favourite_star_full);
                }
                else
                {
                    ivFavourite.SetImageResource(Resource.Drawable.favourite_star_empty);
                }
            };

            btnAddToCalendar.Click += (sender, e) =>
            {
                AddToCalendar(ev.Name, ev.ShortNotes, _startDate, _endDate);
            };

            btnBackToResults.Click += (sender, e) =>
            {
                Finish();
            };
        }

        /// <summary>
        /// Tints layer 0 of each background with SrcIn, which keeps the layer's shape and alpha but
        /// replaces its colour. Every background used here must be a LayerDrawable or the cast
        /// throws. Configuration colours are stored without the leading "#".
        /// </summary>
        protected void SetColors(){
                foreach (Button b in _buttons)
                {
                    LayerDrawable background = (LayerDrawable)b.Background;
                    Drawable buttonRoundrect = background.GetDrawable(0);
                    buttonRoundrect.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                    // The "dd" becomes the alpha byte in ParseColor's #AARRGGBB form when the
                    // configured text colour has six digits.
                    b.SetTextColor(Color.ParseColor("#dd" + _dp.CurrentConfiguration.TopBarTextColour));
                }

                foreach (ImageButton b in _imageButtons)
                {
                    LayerDrawable background = (LayerDrawable)b.Background;
                    Drawable buttonRoundrect = background.GetDrawable(0);
                    buttonRoundrect.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.ButtonColour), PorterDuff.Mode.SrcIn);
                }

                //topBar
                RelativeLayout rlHeader = FindViewById<RelativeLayout>(Resource.Id.headerBar);
                // Header and footer are tinted the same way with the top and bottom bar colours;
                // Invalidate requests a redraw with the new filter.
                LayerDrawable backgroundB = (LayerDrawable)rlHeader.Background;
                Drawable backgroundR = backgroundB.GetDrawable(0);
                backgroundR.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarColour), PorterDuff.Mode.SrcIn);
                backgroundB.Dispose();
                rlHeader.Invalidate();



                RelativeLayout rlFooter = FindViewById<RelativeLayout>(Resource.Id.footerBar);
                LayerDrawable backgroundfB = (LayerDrawable)rlFooter.Background;
                Drawable backgroundfR = backgroundfB.GetDrawable(0);
                backgroundfR.SetColorFilter(Color.ParseColor("#" + _dp.CurrentConfiguration.BottomBarColour), PorterDuff.Mode.SrcIn);
                backgroundfB.Dispose();

                rlFooter.Invalidate();


                TextView lblWhere = FindViewById<TextView>(Resource.Id.lblWhere);

                lblWhere.SetTextColor(Color.ParseColor("#" + _dp.CurrentConfiguration.TopBarTextColour));
        }

        private void AddToCalendar(string evName, string evNotes, DateTime evStart, DateTime evEnd)
        {
            Calendar evtStart = Calendar.GetInstance(Java.Util.Locale.English);
            // Java Calendar months start at 0 while DateTime months start at 1, so December (12)
            // becomes 11. Calendar.GetInstance uses the device's default time zone.
            evtStart.Set(evStart.Year, evStart.Month - 1, evStart.Day, evStart.Hour, evStart.Minute);
            Calendar evtEnd = Calendar.GetInstance(Java.Util.Locale.English);
            evtEnd.Set(evEnd.Year, evEnd.Month - 1, evEnd.Day, evEnd.Hour, evEnd.Minute);

            // ActionEdit with the calendar event item type opens an editor for the user to save;
            // the extras carry title, description, and begin and end times in epoch milliseconds.
            Intent calIntent = new Intent(Intent.ActionEdit);
            calIntent.SetData(CalendarContract.ContentUri);
            calIntent.SetType("vnd.android.cursor.item/event");
            calIntent.PutExtra("title", evName);
            calIntent.PutExtra("description", evNotes);
            calIntent.PutExtra("beginTime", evtStart.TimeInMillis);
            calIntent.PutExtra("endTime", evtEnd.TimeInMillis);
            StartActivity(calIntent);
        }
    }
}
