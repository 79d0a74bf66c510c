/*
 * Shows one piece of information as a dialog with a title, an image and HTML content. NewInstance
 * packs the three strings into the fragment's arguments, and OnCreate reads them back, so they
 * live in the arguments Bundle rather than in constructor state. OnCreateView builds the view,
 * asks ImageManager for the image and loads the styled HTML into a WebView. If the image is not
 * ready yet, UpdatedImage receives it later, and both routes end in SetImage, which draws the
 * image on the UI thread.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Graphics.Drawables;

using MonoTouch.Dialog.Utilities;

using Buzz.Shared;

namespace AroundMe
{
    public class InfoFragment : DialogFragment, IImageUpdated
    {
        private string _title;
        private string _imageURL;
        private string _htmlContent;

        private ImageView ivInfoImage;

        private const string TITLE = "title";
        private const string IMAGE_URL = "imageURL";
        private const string HTML_CONTENT = "htmlContent";

        DataProvider _dp;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);                      
            
            _title = this.Arguments.GetString(TITLE);
            _imageURL = this.Arguments.GetString(IMAGE_URL);
            _htmlContent = this.Arguments.GetString(HTML_CONTENT);

            _dp = DataProvider.GetInstance();
        }

        /// <summary>
        /// Use this instead of the constructor, because OnCreate reads all three values from
        /// Arguments and would fail if no Bundle had been set.
        /// </summary>
        public static InfoFragment NewInstance(string title, string imageURL, string htmlContent)
        {
            InfoFragment dialogFragment = new InfoFragment();
            
            Bundle b = new Bundle();
            b.PutString(TITLE, title);
            b.PutString(IMAGE_URL, imageURL);
            b.PutString(HTML_CONTENT, htmlContent);

            dialogFragment.Arguments = b;

            return dialogFragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflate the layout to use as dialog or embedded fragment        
            View v = inflater.Inflate(Resource.Layout.infofragment, container, false);                            
            
            ivInfoImage = v.FindViewById<ImageView>(Resource.Id.ivInfoImage);
            
            // This fragment is passed as the IImageUpdated listener, so UpdatedImage can deliver
            // the image later when none is returned here.
            Drawable image = ImageManager.Instance.GetImage(_imageURL, this);
            
            if (image != null)
            {
                SetImage(image);
            }
            
            // the passed title is only shown when loaded as Favourites
            if (_title == "Favourites")
            {
                Dialog.SetTitle(_title);
            }

            else
            {
                Dialog.SetTitle("Information");
            }

            WebView webView = v.FindViewById<WebView>(Resource.Id.wbInfoContent);

            LinearLayout ll = v.FindViewById<LinearLayout>(Resource.Id.llInfoDialog);

            // The content panel is set to 90% of the screen width; on a 1080-pixel-wide screen
            // that is 972.0, cast to 972.
            double maxWidth = Resources.DisplayMetrics.WidthPixels * 0.9;
                       
            ViewGroup.LayoutParams current = ll.LayoutParameters;
            current.Width = (int)maxWidth;
            ll.LayoutParameters = current;
                     
            // own style sheet for the html content.
            // h3 colour needs to be dynamically applied.
            string style = Constants.webStyles + _dp.CurrentConfiguration.TopBarColour + Constants.webStylesEnd;

            // The template receives the style block as argument 0 and the HTML as argument 1.
            var data = string.Format(Constants.webTemplateFormatString, style, _htmlContent); 
            
            // Loads the composed page as UTF-8 HTML with an explicit base URL and an empty history
            // URL.
            webView.LoadDataWithBaseURL("fake://blah.com", data, "text/html", "utf-8", "");

            return v;
        }

        public void UpdatedImage(Uri uri)
        {
            // Fetches the drawable again by the URI's absolute form, this time passing no
            // listener.
            Drawable image = ImageManager.Instance.GetImage(uri.AbsoluteUri, null);
            SetImage(image);
        }

        private void SetImage(Drawable drawable)
        {
            // Scales the drawable down to the image view's measured size before it is displayed.
            var bm = AndroidHelpers.SampledBitmapFromDrawable(drawable, ivInfoImage.MeasuredWidth, ivInfoImage.MeasuredHeight);

            // Activity is null once the dialog is closed and the fragment detached; the image is
            // then dropped.
            Activity?.RunOnUiThread(() =>
            {
                // The image view is made visible only once a bitmap is set, and the bitmap and
                // drawable are disposed right after the bitmap is handed to the view.
                ivInfoImage.SetImageBitmap(bm);
                ivInfoImage.Visibility = ViewStates.Visible;
                bm.Dispose();
                drawable.Dispose();
            });
        }
    }
}
