// Stand-in of the Android host (Mono.Android) for the AroundMe app: a web view that keeps the HTML it was given; nothing is rendered.
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Host;
using Android.Util;

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		bool loaded;

		public WebView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public string Html { get; private set; }

		// The page loads after the call returns, as on Android: until then ContentHeight is 0.
		public void LoadDataWithBaseURL (string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Html = data;
			loaded = false;
			Device.Post (() => loaded = Html == data);
		}

		// The HTML as text: tags dropped, entities decoded, white space folded.
		public string Text {
			get {
				if (Html == null)
					return "";
				var s = Regex.Replace (Html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				s = Regex.Replace (s, @"<(br|/p|/div|/h\d|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
				s = WebUtility.HtmlDecode (Regex.Replace (s, "<[^>]*>", " "));
				s = Regex.Replace (s, @"[ \t\r\u00a0]+", " ");
				return Regex.Replace (s, @"\s*\n\s*", "\n").Trim ();
			}
		}

		// Content height in CSS pixels: a line of 16px per 40 characters of text.
		public int ContentHeight {
			get {
				if (!loaded)
					return 0;
				int lines = 0;
				foreach (var l in Text.Split ('\n'))
					lines += 1 + l.Length / 40;
				return lines * 16;
			}
		}

		protected internal override string DescribeDetails ()
		{
			return "\"" + Text + "\"";
		}
	}
}
