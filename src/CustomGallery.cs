/*
 * Gallery whose fling passes zero horizontal velocity to the base, so a swipe does not carry it
 * across several items on momentum.
 */
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Util;

namespace AroundMe
{
    class CustomGallery : Android.Widget.Gallery
    {

        public CustomGallery(Context context) : base(context) { }
        public CustomGallery(Context context, IAttributeSet attrSet) : base(context, attrSet) { }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return base.OnFling(e1, e2, 0, velocityY);

        }

    }
}
