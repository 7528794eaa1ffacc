namespace Jalnotec.Commerce.Droid.Activities
{
    using Android.Content;
    using Android.Views;
    using Jalnotec.Commerce.Core.ViewModels;
    using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
    using Jalnotec.Commerce.Droid.Helpers;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.Views;

    /// <summary>
    /// Rows of a card-and-address entry form (the checkout card screen): a row layout is picked
    /// from the type of the wrapped cell view model, and rows with a group title become section
    /// headers. The layouts are the saved-payment form's.
    /// </summary>
    public class AddressEntryAdapter : MvxAdapter
    {
        /// <summary>
        /// Built once and handed back for every later request, so the loaded card form and what
        /// was typed into it survive scrolling.
        /// </summary>
        private TokenExWebViewItem webViewItem;

        public AddressEntryAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (!(dataContext is FlatListCellViewModel flatListCellViewModel))
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.listitem_EditText);
            }

            if (!string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
            {
                return base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.listitem_FlatListHeader);
            }

            var cellViewModel = flatListCellViewModel.ViewModel;
            if (cellViewModel is TokenExCellViewModel tokenExCellViewModel)
            {
                if (this.webViewItem == null)
                {
                    this.webViewItem = (TokenExWebViewItem)base.GetBindableView(convertView, tokenExCellViewModel, parent, Resource.Layout.listitem_tokenex);
                    this.webViewItem.DataContext = flatListCellViewModel;
                }

                return this.webViewItem;
            }

            MvxFrameControl cellView;
            if (cellViewModel is DefaultTextCellViewModel)
            {
                cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_DefaultText);
            }
            else if (cellViewModel is DefaultPickerTextCellViewModel)
            {
                cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_DefaultPickerText);
            }
            else if (cellViewModel is DefaultSwitchCellViewModel)
            {
                cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_DefaultSwitch);
            }
            else if (cellViewModel is CellGroupViewModel)
            {
                cellView = (MvxFrameControl)base.GetBindableView(null, cellViewModel, parent, Resource.Layout.listitem_FlatListHeader);
            }
            else if (cellViewModel is ListViewButtonViewModel)
            {
                cellView = (MvxFrameControl)base.GetBindableView(null, cellViewModel, parent, Resource.Layout.listitem_ListViewButton);
            }
            else
            {
                cellView = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.listitem_EditText);
            }

            if (cellViewModel is BaseCellViewModel baseCellViewModel)
            {
                // The test label becomes the accessibility description, so UI tests find the row.
                cellView.ContentDescription = baseCellViewModel.TestLabel;
            }

            return cellView;
        }
    }
}
