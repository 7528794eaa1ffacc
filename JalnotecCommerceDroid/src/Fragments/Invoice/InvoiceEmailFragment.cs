/*
 * Shows the invoice email screen in the main activity's content frame. After the base list view is
 * set up, its adapter is replaced with one that gives text cells and group cells their own layouts
 * and shows every other row with cell_unknown.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Invoice;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Fragments.Invoice
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, addToBackStack: false)]
    [Register("jalnotec.commerce.droid.fragments.InvoiceEmailFragment")]
    public class InvoiceEmailFragment : BaseActionToolbarListViewItemFragment<InvoiceEmailViewModel>
    {
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Runs after base.OnViewCreated, which listItems is expected to be ready by.
            var adapter = new InvoiceEmailAdapter(Context, (IMvxAndroidBindingContext)BindingContext);
            listItems.Adapter = adapter;
        }

        private class InvoiceEmailAdapter : MvxAdapter
        {
            public InvoiceEmailAdapter(Android.Content.Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            /// <summary>
            /// Only flat cells with an empty GroupTitle and a text or group view model get
            /// dedicated layouts. Titled flat cells, other row types and non-flat items all fall
            /// through to cell_unknown.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel flatListCellViewModel)
                {
                    MvxFrameControl itemView = null;
                    if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
                    {
                        if (flatListCellViewModel.ViewModel is DefaultTextCellViewModel)
                        {
                            // The text row binds to the flat cell wrapper, not its inner view
                            // model.
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_single_text_view);
                            itemView.DataContext = flatListCellViewModel;
                            return itemView;
                        }

                        if (flatListCellViewModel.ViewModel is CellGroupViewModel cellGroupViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, cellGroupViewModel, parent, Resource.Layout.cell_group_header);
                            // Inflated with the group view model, then rebound to the flat cell
                            // wrapper, so bindings in cell_group_header resolve against the
                            // wrapper.
                            itemView.DataContext = flatListCellViewModel;
                            return itemView;
                        }
                    }
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.cell_unknown);
            }
        }
    }
}
