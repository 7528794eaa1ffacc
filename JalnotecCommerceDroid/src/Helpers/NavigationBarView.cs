using Android.Content;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Search header of the brand list: the same search field as the quick-order screen's, on
    /// the SearchBarViewModel it has as DataContext.
    /// </summary>
    public class NavigationBarView : QuickSearchBarView
    {
        public NavigationBarView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
