/*
 * Shows the account screen as a list in the main activity's bottom-navigation tab. The base class
 * creates the view and list first. This code then attaches a dynamic-content adapter to that list
 * and binds the adapter's item source one way to the view model's DataSource. The binding passes
 * through a converter that gets the view model as its parameter. The fragment is neither cached
 * nor added to the back stack.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Converters;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Core;

namespace Jalnotec.Commerce.Droid.Fragments.Account
{
    [BottomNavigationFragmentPresentation(
        ActivityHostViewModelType = typeof(MainViewModel),
        FragmentContentId = Resource.Id.content_frame,
        TabActionId = Resource.Id.nav_settings,
        IsCacheableFragment = false, AddToBackStack = false)]

    [Register("jalnotec.commerce.droid.fragments.AccountFragment")]
    public class AccountFragment : BaseDynamicContentListFragment<AccountViewModel>
    {
        BaseDynamicContentListAdapter adapter;

        protected override int FragmentId => Resource.Layout.account_fragment;

        protected override int ListViewId => Resource.Id.data_list;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The binding context is cast to the Android interface the adapter constructor needs.
            // The adapter must exist and be set on the list before the binding below targets it.
            adapter = new BaseDynamicContentListAdapter(Activity, (IMvxAndroidBindingContext)BindingContext) { ReloadOnAllItemsSourceSets = true };
            ListView.Adapter = adapter;

            var set = this.CreateBindingSet<AccountFragment, AccountViewModel>();
            // OneWay means only view model changes flow to the list. The converter turns each
            // DataSource value into adapter items.
            set.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.DataSource).WithConversion<AccountListItemSourceConverter>(ViewModel).OneWay();
            set.Apply();
        }
    }
}
