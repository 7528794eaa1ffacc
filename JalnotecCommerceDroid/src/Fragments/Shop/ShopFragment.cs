/*
 * Shows the shop tab as a dynamic content list. After the base view setup it attaches a list
 * adapter and styles the header toolbar, then binds the adapter's items to the view model's data
 * source and the toolbar title to its title.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;
using Xamarin.Essentials;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Core.ViewModels.Menu;

namespace Jalnotec.Commerce.Droid.Fragments.Shop
{
    /// <summary>
    /// Places the fragment in content_frame of the activity hosting MainViewModel, tied to the shop
    /// menu tab.
    /// </summary>
    [BottomNavigationFragmentPresentation(FragmentContentId = Resource.Id.content_frame,
        TabActionId = Resource.Id.shopMenu, ActivityHostViewModelType = typeof(MainViewModel))]
    [Android.Runtime.Register(nameof(ShopFragment))]
    public class ShopFragment : BaseDynamicContentListFragment<ShopViewModel>
    {
        private BaseDynamicContentListAdapter adapter;
        private DefaultWhiteToolbar toolbar;

        protected override int FragmentId => Resource.Layout.fragment_shop;
        protected override int ListViewId => Resource.Id.listView;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The adapter must exist before the bindings below, which bind its ItemsSource.
            adapter = new BaseDynamicContentListAdapter(Activity, (IMvxAndroidBindingContext) BindingContext);
            // ListView is used without a null check, so fragment_shop must contain the list view.
            ListView.Adapter = adapter;

            // The cast throws if the headerBar view is not a DefaultWhiteToolbar.
            toolbar = (DefaultWhiteToolbar) View.FindViewById(Resource.Id.headerBar);
            // Colour and back button are set in code before title binding, so the toolbar is
            // styled before data arrives.
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
            // HasBackButton is inherited, since this fragment does not override it.
            toolbar.HasBackButton = HasBackButton;

            var set = this.CreateBindingSet<ShopFragment, ShopViewModel>();
            set.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.DataSource);
            // The property is named through nameof, so renaming TitleText keeps this binding in
            // step.
            set.Bind(toolbar).For(nameof(toolbar.TitleText)).To(vm => vm.Title);

            // Neither the adapter nor the toolbar receives view model values until Apply runs.
            set.Apply();
        }
    }
}
