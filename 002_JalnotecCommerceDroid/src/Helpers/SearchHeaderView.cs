using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Header of the search screen holding the search bar; the search screen clears its focus
    /// when the keyboard is dismissed and measures from its bottom edge.
    /// </summary>
    public class SearchHeaderView : MvxFrameControl
    {
        public SearchHeaderView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
