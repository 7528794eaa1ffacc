using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Horizontal scroll view whose scrolling can be switched off, e.g. while placeholders cover
    /// its content.
    /// </summary>
    public class CustomHorizontalScrollView : HorizontalScrollView
    {
        public CustomHorizontalScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// While false, touches neither scroll the view nor reach its items.
        /// </summary>
        public bool IsTouchable { get; set; } = true;

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return this.IsTouchable ? base.OnInterceptTouchEvent(ev) : true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return this.IsTouchable && base.OnTouchEvent(e);
        }
    }
}
