using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels.Search;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Autocomplete row of the search screen (a trending item, brand or category): shows the
    /// cell's title with the typed text in bold.
    /// </summary>
    public class SearchAutocompleteListDefaultItem : MvxFrameControl
    {
        private string boldTitleSubstring;

        public SearchAutocompleteListDefaultItem(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// The first case-insensitive match of this text in the title is shown in bold; set it
        /// after DataContext.
        /// </summary>
        public string BoldTitleSubstring
        {
            get => this.boldTitleSubstring;
            set
            {
                this.boldTitleSubstring = value;
                this.ShowTitle();
            }
        }

        private void ShowTitle()
        {
            var title = (this.DataContext as SearchAutocompleteBaseCellViewModel)?.Title;
            var titleTextView = this.FindViewById<TextView>(Resource.Id.title);
            if (titleTextView == null || string.IsNullOrEmpty(title))
            {
                return;
            }

            var spannableTitle = new SpannableString(title);
            var startIndex = string.IsNullOrEmpty(this.boldTitleSubstring)
                ? -1
                : title.IndexOf(this.boldTitleSubstring, System.StringComparison.OrdinalIgnoreCase);
            if (startIndex != -1)
            {
                spannableTitle.SetSpan(new StyleSpan(TypefaceStyle.Bold), startIndex, startIndex + this.boldTitleSubstring.Length, SpanTypes.ExclusiveExclusive);
            }

            titleTextView.SetText(spannableTitle, TextView.BufferType.Spannable);
        }
    }
}
