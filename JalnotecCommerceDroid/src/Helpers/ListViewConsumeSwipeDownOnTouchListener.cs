using Android.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// For a list inside a sliding sheet: while the list can still scroll up, its parents may
    /// not take the touch, so a downward swipe scrolls the list instead of dragging the sheet.
    /// </summary>
    public class ListViewConsumeSwipeDownOnTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        /// <summary>
        /// Never consumes the touch itself, so the list still scrolls.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(v.CanScrollVertically(-1));
            }

            return false;
        }
    }
}
