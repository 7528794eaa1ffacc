/*
 * Hosts the main screen with a bottom navigation bar of shop, search, account and cart tabs.
 * Choosing a tab swaps its icon to the selected SVG, reverts the previous tab's icon, and asks
 * MainViewModel to show the matching section. Icons are SVG resources that FFImageLoading renders
 * into a detached ImageView and then copies onto the menu item on the UI thread. Two properties
 * are bound from the view model: IsCartEmpty chooses the populated or unpopulated cart icon, and
 * IsLoading hides the content container and can remove the cart tab. Back presses go to the view
 * model.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.AppCompat.App;
    using FFImageLoading;
    using FFImageLoading.Svg.Platform;
    using FFImageLoading.Work;
    using Google.Android.Material.BottomNavigation;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels;
    using Jalnotec.Commerce.Core.ViewModels.Menu;
    using Jalnotec.Commerce.Droid.Helpers;
    using Jalnotec.Commerce.Droid.Services;
    using Microsoft.AppCenter.Analytics;
    using AppCenterCrashes = Microsoft.AppCenter.Crashes.Crashes;
    using MvvmCross;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Plugin.Color.Platforms.Android;
    using MvvmCross.Platforms.Android.Presenters.Attributes;

    [MvxActivityPresentation]
    [Activity(Label = "Main Activity", MainLauncher = false, Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, Name = "jalnotec.commerce.droid.MainActivity")]
    public class MainActivity : BaseActivity<MainViewModel>
    {
        private readonly IClientService clientService;
        private readonly IAppConfigurationService appConfigurationService;
        private readonly ITrackingService trackingService;
        private LinearLayout container;
        private BottomNavigationView bottomNavigation;
        /// <summary>
        /// Cached in OnCreate so the cart icon can still be refreshed through this reference,
        /// including from the IsCartEmpty setter.
        /// </summary>
        private IMenuItem cartItem;
        /// <summary>
        /// Read by GetMenuIconName, so it must hold the new value before any cart icon is rebuilt.
        /// </summary>
        private bool isCartEmpty;

        public bool IsCartEmpty
        {
            get
            {
                return isCartEmpty;
            }

            set
            {
                // Stored before the refresh below because GetMenuIconName reads the field rather
                // than the incoming value.
                isCartEmpty = value;

                // Skips the icon refresh while the views are not yet found; the cart keeps its
                // selected or unselected look based on the current selection.
                if (bottomNavigation != null && cartItem != null)
                {
                    var iconName = GetMenuIconName(cartItem.ItemId, bottomNavigation.SelectedItemId == cartItem.ItemId);
                    SetupMenuItem(cartItem, iconName, cartItem.TitleFormatted.ToString());
                }
            }
        }

        /// <summary>
        /// Set-only, so OnCreate binds it by name rather than by a property expression, which needs
        /// a getter.
        /// </summary>
        public bool IsLoading
        {
            set
            {
                if (value)
                {
                    if (container != null)
                    {
                        container.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    // The cart tab is removed only when HasCheckout is known and false; a null
                    // HasCheckout leaves the tab in place.
                    if (this.ViewModel.HasCheckout.HasValue && !this.ViewModel.HasCheckout.Value && this.bottomNavigation != null)
                    {
                        this.bottomNavigation.Menu.RemoveItem(Resource.Id.bottom_nav_cart);
                    }

                    if (container != null)
                    {
                        container.Visibility = ViewStates.Visible;
                    }
                }
            }
        }

        public MainActivity()
        {
            this.clientService = Mvx.IoCProvider.Resolve<IClientService>();
            this.appConfigurationService = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            this.trackingService = Mvx.IoCProvider.Resolve<ITrackingService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Xamarin.Essentials needs the activity and saved state before its APIs are used.
            Xamarin.Essentials.Platform.Init(this, bundle);
            TrackingService.GetInstance().Initialize();

            // Allows vector drawables from resources on older Android versions through AppCompat.
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            SetContentView(Resource.Layout.activity_main);

            this.container = FindViewById<LinearLayout>(Resource.Id.container);
            this.bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
            this.cartItem = this.bottomNavigation.Menu.FindItem(Resource.Id.bottom_nav_cart);

            this.SetBottomNavigationColors();
            // At this point isCartEmpty is still false, so the cart shows a populated icon until
            // the IsCartEmpty binding delivers the view model's value and the setter rebuilds it.
            this.SetupBottomNavigationIcons();
            //Temporary hack solution for letting all the menu items show, instead of replacing them with ... (ellipses)
            BottomNavigationViewHelper.DisableShiftMode(this.bottomNavigation);
            this.bottomNavigation.NavigationItemSelected += BottomNavigationItemSelected;

            // Only a fresh start with no saved state navigates to the shop section here; a
            // recreated activity does not.
            if (bundle == null)
            {
                ViewModel.ShowShop(Resource.Id.bottom_nav_shop);
            }

            var set = CreateBindingSet<MainActivity, MainViewModel>();
            set.Bind(this).For(а => а.IsCartEmpty).To(vm => vm.IsCartEmpty);
            set.Bind(this).For("IsLoading").To(vm => vm.IsLoading);
            set.Apply();

            // Runs after the bindings are applied, so values the reload raises reach IsCartEmpty
            // and IsLoading.
            this.ViewModel?.ReloadCart();
        }

        private void BottomNavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            // Android raises this event before the selection changes, so SelectedItemId still
            // names the previous tab. Example: moving from shop to an empty cart sets shop to
            // "shop.svg" and cart to "cart_unpopulated_selected.svg".
            var oldItem = this.bottomNavigation.Menu.FindItem(this.bottomNavigation.SelectedItemId);
            var oldIconName = GetMenuIconName(oldItem.ItemId, false);
            this.SetupMenuItem(oldItem, oldIconName, oldItem.TitleFormatted.ToString());

            var newItem = e.Item;
            var newIconName = GetMenuIconName(newItem.ItemId, true);
            this.SetupMenuItem(newItem, newIconName, newItem.TitleFormatted.ToString());

            // Each tab passes its own menu id to the view model; an id not listed here changes
            // icons but navigates nowhere.
            switch (e.Item.ItemId)
            {
                case Resource.Id.bottom_nav_shop:
                    this.ViewModel.ShowShop(e.Item.ItemId);
                    break;
                case Resource.Id.bottom_nav_search:
                    this.ViewModel.ShowSearch(e.Item.ItemId);
                    break;
                case Resource.Id.bottom_nav_account:
                    this.ViewModel.ShowAccount(e.Item.ItemId);
                    break;
                case Resource.Id.bottom_nav_cart:
                    this.ViewModel.ShowCart(e.Item.ItemId);
                    break;
            }

            if (this.SupportActionBar != null)
            {
                // Cleared after each tab change so no stale title remains on the action bar.
                this.SupportActionBar.Title = "";
            }
        }

        protected override void OnDestroy()
        {
            this.bottomNavigation.NavigationItemSelected -= BottomNavigationItemSelected;
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Back handling is left entirely to the view model; the base behavior is not called.
            ViewModel.GoBack();
        }

        private void SetBottomNavigationColors()
        {
            // State lists match in order, so the checked state must come first; the empty array
            // matches every state and acts as the fallback.
            var states = new[]
            {
                new[] { global::Android.Resource.Attribute.StateChecked },
                new int[0]
            };

            // Colors pair by index with states: checked tabs use PrimaryColor, all others use
            // NavIconUncheckedColor.
            var nativeColors = new int[]
            {
                (int)AppColors.PrimaryColor.ToNativeColor(),
                (int)AppColors.NavIconUncheckedColor.ToNativeColor()
            };

            var colorStateList = new ColorStateList(states, nativeColors);

            this.bottomNavigation.ItemIconTintList = colorStateList;
            // The same list tints both icons and labels, so they always change color together.
            this.bottomNavigation.ItemTextColor = colorStateList;
        }

        private void SetupBottomNavigationIcons()
        {
            // Each tab's icon is picked by comparing its id with the current selection; titles are
            // set here rather than taken from the menu resource.
            var selectedId = this.bottomNavigation.SelectedItemId;

            var shopItem = this.bottomNavigation.Menu.FindItem(Resource.Id.bottom_nav_shop);
            var shopIconName = GetMenuIconName(shopItem.ItemId, selectedId == shopItem.ItemId);
            this.SetupMenuItem(shopItem, shopIconName, "Shop");

            var searchItem = this.bottomNavigation.Menu.FindItem(Resource.Id.bottom_nav_search);
            var searchIconName = GetMenuIconName(searchItem.ItemId, selectedId == searchItem.ItemId);
            this.SetupMenuItem(searchItem, searchIconName, "Search");

            var accountItem = this.bottomNavigation.Menu.FindItem(Resource.Id.bottom_nav_account);
            var accountIconName = GetMenuIconName(accountItem.ItemId, selectedId == accountItem.ItemId);
            this.SetupMenuItem(accountItem, accountIconName, "Account");


            var cartIconName = GetMenuIconName(this.cartItem.ItemId, selectedId == this.cartItem.ItemId);
            this.SetupMenuItem(this.cartItem, cartIconName, "Cart");
        }

        private void SetupMenuItem(IMenuItem menuItem, string iconName, string title)
        {
            // The title is set at once, while the icon arrives later when the asynchronous load
            // succeeds.
            menuItem?.SetTitle(title);
            // A fresh ImageView serves only as the load target; it is never added to a layout, and
            // its drawable is handed to the menu item.
            var imageView = new ImageView(this);
            ImageService.Instance.LoadCompiledResource(iconName)
                .Success(() =>
                {
                    // The success callback may run off the UI thread, so touching the menu item is
                    // posted to the UI thread.
                    this.RunOnUiThread(() =>
                    {
                        try
                        {
                            menuItem?.SetIcon(imageView?.Drawable);
                        }
                        catch (InvalidOperationException ex)
                        {
                            // The exception is only reported, and the item keeps its previous
                            // icon.
                            this.trackingService.TrackException(ex);
                        }
                    });
                })
                .WithCustomDataResolver(new SvgDataResolver(20,
                    20, useDipUnits: true))
                .Into(imageView);
        }

        private string GetMenuIconName(int menuItemId, bool isSelected)
        {
            // Returns null for ids outside the four tabs; cart names also depend on isCartEmpty,
            // e.g. a non-empty, unselected cart gives "cart_populated.svg".
            switch (menuItemId)
            {
                case Resource.Id.bottom_nav_shop:
                    return isSelected ? "shop_selected.svg" : "shop.svg";
                case Resource.Id.bottom_nav_search:
                    return isSelected ? "search_selected.svg" : "search.svg";
                case Resource.Id.bottom_nav_account:
                    return isSelected ? "account_selected.svg" : "account.svg";
                case Resource.Id.bottom_nav_cart:
                    if (this.isCartEmpty)
                    {
                        return isSelected ? "cart_unpopulated_selected.svg" : "cart_unpopulated.svg";
                    }

                    return isSelected ? "cart_populated_selected.svg" : "cart_populated.svg";
            }

            return null;
        }

        private enum ToolbarType
        {
            None,
            Default,
            Search,
            OrderHistory,
            Shop,
            SignIn,
            ContentPage
        }
    }
}
