using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Order;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Order
{
    /// <summary>
    /// Order-history status filter: one row per facet, each a grid of its values, with reset and
    /// done buttons. Nothing reaches the order list until done runs the save command.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, addToBackStack: false)]
    [Register("OrderFilterFragment")]
    public class OrderFilterFragment : BaseFragment<OrderFilterViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_order_filter;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var listView = view.FindViewById<MvxListView>(Resource.Id.filterListView);
            var adapter = new OrderFilterItemsAdapter(Context, (IMvxAndroidBindingContext)BindingContext, ViewModel);
            listView.Adapter = adapter;

            var resetButton = view.FindViewById<Button>(Resource.Id.filterResetButton);
            var doneButton = view.FindViewById<Button>(Resource.Id.filterDoneButton);
            resetButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
            doneButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());

            var bindingSet = this.CreateBindingSet<OrderFilterFragment, OrderFilterViewModel>();
            bindingSet.Bind(adapter).For(a => a.ItemsSource).To(vm => vm.Filters);
            bindingSet.Bind(resetButton).For(b => b.Text).To(vm => vm.ResetButtonText);
            bindingSet.Bind(resetButton).To(vm => vm.ClearCommand);
            bindingSet.Bind(doneButton).For(b => b.Text).To(vm => vm.DoneButtonText);
            bindingSet.Bind(doneButton).To(vm => vm.SaveCommand);
            bindingSet.Apply();
        }

        private class OrderFilterItemsAdapter : MvxAdapter
        {
            private readonly OrderFilterViewModel viewModel;

            public OrderFilterItemsAdapter(Context context, IMvxAndroidBindingContext bindingContext, OrderFilterViewModel viewModel) : base(context, bindingContext)
            {
                this.viewModel = viewModel;
            }

            /// <summary>
            /// Every facet uses the filter row layout; the row view is the layout's root inside the
            /// bindable frame, and it reports which value was tapped.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var itemView = (MvxFrameControl)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.filter_list_item);
                if (itemView.GetChildAt(0) is FilterListItemView filterView && dataContext is FilterValueViewModelCollection collection)
                {
                    if (filterView.FindViewById(Resource.Id.filterTitle) is TextView title)
                    {
                        title.Text = collection.Title;
                    }

                    // A recycled row still holds the handler of the facet it showed before.
                    filterView.ResetSelectHandlers();
                    filterView.FilterValueSelectHandler += (sender, position) => SelectValue(collection, position);
                    filterView.SetupList(collection.Values, collection.ExpandCollapseButtonVisible);
                }

                return itemView;
            }

            /// <summary>
            /// The view model reads IsSelected as already flipped, then reloads the facets.
            /// </summary>
            private async void SelectValue(FilterValueViewModelCollection collection, int position)
            {
                var value = collection.Values[position];
                value.IsSelected = !value.IsSelected;
                await viewModel.SelectFilter(value);
            }
        }
    }
}
