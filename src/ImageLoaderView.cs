using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using MonoTouch.Dialog.Utilities;

namespace AroundMe
{
	/// <summary>
	/// An image view that shows a remote image, once the ImageManager has it.
	/// </summary>
	public class ImageLoaderView : ImageView, IImageUpdated
	{
		private string _url;

		public ImageLoaderView (Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public void UpdateView (string url)
		{
			_url = url;
			if (!string.IsNullOrEmpty (url)) {
				SetImageDrawable (ImageManager.Instance.GetImage (url, this));
			}
		}

		public void UpdatedImage (Uri uri)
		{
			if (uri.AbsoluteUri == _url) {
				((Android.App.Activity)Context).RunOnUiThread (() => SetImageDrawable (ImageManager.Instance.GetImage (_url)));
			}
		}
	}
}
