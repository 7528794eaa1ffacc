/*
 * Shows the search landing tab as a bound list. FragmentId and ListViewId pick the layout and list
 * for the base class. Once the base setup has run, this fragment attaches an adapter whose items
 * follow the view model's DataSource, and it gives the search header its own view model.
 */
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Fragments.Search
{
    /// <summary>
    /// Landing tab of the bottom navigation, hosted in the main content area.
    /// </summary>
    [BottomNavigationFragmentPresentation(ActivityHostViewModelType = typeof(Core.ViewModels.Menu.MainViewModel), FragmentContentId = Resource.Id.content_frame, TabActionId = Resource.Id.searchLandingMenuItem)]
    [Register("jalnotec.commerce.droid.fragments.SearchLandingFragment")]
    public class SearchLandingFragment : BaseDynamicContentListFragment<SearchLandingViewModel>
    {
        
        protected override int FragmentId => Resource.Layout.fragment_search_landing;

        protected override int ListViewId => Resource.Id.searchLandingListView;

        private BaseDynamicContentListAdapter adapater;
        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The adapter is created after base setup so ListView exists; its items are bound to
            // the view model's DataSource.
            adapater = new BaseDynamicContentListAdapter(Activity, BindingContext);

            ListView.Adapter = adapater;

            var bindingSet = this.CreateBindingSet<SearchLandingFragment, SearchLandingViewModel>();
            bindingSet.Bind(adapater).For(o => o.ItemsSource).To(vm => vm.DataSource);
            // The header's DataContext is set to the nested SearchBarViewModel, so the header's
            // own bindings resolve against that object rather than against SearchLandingViewModel.
            bindingSet.Bind(view.FindViewById<SearchHeaderView>(Resource.Id.searchHeaderView)).For(v => v.DataContext).To(vm => vm.SearchBarViewModel);
            // None of the bindings in this set take effect until Apply runs.
            bindingSet.Apply();
        }
    }
}
