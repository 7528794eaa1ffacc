using Android.Content;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Search field of the quick-order screen, working on the SearchBarViewModel it has as
    /// DataContext: typing updates the query, the keyboard action runs the search command.
    /// </summary>
    public class QuickSearchBarView : MvxFrameControl
    {
        private readonly EditText searchEditText;

        public QuickSearchBarView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.searchEditText = new EditText(context);
            this.searchEditText.TextChanged += (sender, e) =>
                (this.DataContext as SearchBarViewModel)?.UpdateSearchText(this.searchEditText.Text, this.ShouldNotifyViewModelOnEveryKeyStroke);
            this.searchEditText.EditorAction += (sender, e) =>
                (this.DataContext as SearchBarViewModel)?.SearchCommand?.Execute(this.searchEditText.Text);
            this.AddView(this.searchEditText);
        }

        /// <summary>
        /// When true every change of the text reaches the view model as a query change (for
        /// autocomplete); otherwise the query is only updated quietly.
        /// </summary>
        public bool ShouldNotifyViewModelOnEveryKeyStroke { get; set; }

        /// <summary>
        /// The keyboard action the search field offers.
        /// </summary>
        public ImeAction SearchEditTextImeOptions
        {
            get => this.searchEditText.ImeOptions;
            set => this.searchEditText.ImeOptions = value;
        }
    }
}
