namespace Jalnotec.Commerce.Droid.Activities
{
    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using Jalnotec.Commerce.Core.ViewModels;
    using Jalnotec.Commerce.Droid.Helpers;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.Views;

    /// <summary>
    /// Base filter screen: one row per facet, each a FilterListItemView holding a grid of values,
    /// under a toolbar with reset and done buttons. The subclass sets its content view and then
    /// calls SetupListView and SetupToolbar.
    /// </summary>
    public abstract class BaseFilterActivity<TViewModel, TParameter> : BaseActivity<TViewModel>
        where TViewModel : FilterBaseViewModel<TParameter>
        where TParameter : class
    {
        protected void SetupListView()
        {
            var listView = this.FindViewById<MvxListView>(Resource.Id.filterListView);
            var adapter = new FilterListAdapter(this, (IMvxAndroidBindingContext)this.BindingContext, this.ViewModel);
            listView.Adapter = adapter;

            var set = this.CreateBindingSet<BaseFilterActivity<TViewModel, TParameter>, TViewModel>();
            set.Bind(adapter).For(a => a.ItemsSource).To(vm => vm.Filters);
            set.Apply();
        }

        protected void SetupToolbar()
        {
            var toolbar = this.FindViewById<DefaultToolbar>(Resource.Id.filterToolbar);
            toolbar.HasBackButton = true;
            toolbar.HasListOptions = false;

            var resetButton = this.FindViewById<Button>(Resource.Id.filterResetButton);
            var doneButton = this.FindViewById<Button>(Resource.Id.filterDoneButton);

            var set = this.CreateBindingSet<BaseFilterActivity<TViewModel, TParameter>, TViewModel>();
            set.Bind(toolbar).For(t => t.TitleText).To(vm => vm.Title);
            set.Bind(resetButton).For(b => b.Text).To(vm => vm.ResetButtonText);
            set.Bind(resetButton).To(vm => vm.ClearCommand);
            set.Bind(doneButton).For(b => b.Text).To(vm => vm.DoneButtonText);
            set.Bind(doneButton).To(vm => vm.SaveCommand);
            set.Apply();
        }

        /// <summary>
        /// Shows each facet with the filter row layout. A tap on a value flips its selection and
        /// hands it to the view model, which reloads the facets.
        /// </summary>
        private class FilterListAdapter : MvxAdapter
        {
            private readonly TViewModel viewModel;

            public FilterListAdapter(Context context, IMvxAndroidBindingContext bindingContext, TViewModel viewModel)
                : base(context, bindingContext)
            {
                this.viewModel = viewModel;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var view = (MvxFrameControl)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.filter_list_item);
                if (view.GetChildAt(0) is FilterListItemView filterView && dataContext is FilterValueViewModelCollection collection)
                {
                    if (filterView.FindViewById(Resource.Id.filterTitle) is TextView title)
                    {
                        title.Text = collection.Title;
                    }

                    // A recycled row still holds the handler of the facet it showed before.
                    filterView.ResetSelectHandlers();
                    filterView.FilterValueSelectHandler += (sender, position) => this.SelectValue(collection, position);
                    filterView.SetupList(collection.Values, collection.ExpandCollapseButtonVisible);
                }

                return view;
            }

            private async void SelectValue(FilterValueViewModelCollection collection, int position)
            {
                var value = collection.Values[position];
                value.IsSelected = !value.IsSelected;
                await this.viewModel.SelectFilter(value);
            }
        }
    }
}
