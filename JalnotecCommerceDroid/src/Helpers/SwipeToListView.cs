using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Bound list whose rows are swipe rows (SwipeToListItemView); the rows handle the swiping, so
    /// the list itself behaves as a plain bound list.
    /// </summary>
    public class SwipeToListView : MvxListView
    {
        public SwipeToListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
