using Android.Content;
using Android.Util;
using Android.Views.InputMethods;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Header of the search screen holding the search bar; the search screen clears its focus
    /// when the keyboard is dismissed and measures from its bottom edge. Its search field works
    /// like the quick-order screen's on the SearchBarViewModel it has as DataContext: every change
    /// of the text reaches the view model (for autocomplete), the search key runs the search.
    /// </summary>
    public class SearchHeaderView : QuickSearchBarView
    {
        public SearchHeaderView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.ShouldNotifyViewModelOnEveryKeyStroke = true;
            this.SearchEditTextImeOptions = ImeAction.Search;
        }
    }
}
