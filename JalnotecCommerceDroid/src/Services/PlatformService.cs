/*
 * Carries out the app's on-screen platform actions on Android. These are alert and text-entry
 * dialogs, toasts, a loading indicator, bottom-tab switching, opening URLs and system settings,
 * popup tool menus and bound overlay views. Most methods resolve the current top activity from the
 * MvvmCross IoC container and, when there is one, run their work on that activity's UI thread with
 * RunOnUiThread. The instance keeps state between calls: one progress dialog, the open popup menu
 * with its data and dismiss handler, and overlay views that are inflated once and reused.
 */
namespace Jalnotec.Commerce.Droid.Services
{
    using System;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Net;
    using Android.Provider;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Core.Content;
    using Google.Android.Material.BottomNavigation;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core;
    using Jalnotec.Commerce.Core.Extensions;
    using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces.Enums;
    using Jalnotec.Commerce.Core.ViewModels;
    using Jalnotec.Commerce.Core.ViewModels.Account;
    using Jalnotec.Commerce.Core.ViewModels.Cart;
    using Jalnotec.Commerce.Core.ViewModels.Menu;
    using Jalnotec.Commerce.Core.ViewModels.Products;
    using Jalnotec.Commerce.Core.ViewModels.Quote;
    using Jalnotec.Commerce.Core.ViewModels.Search;
    using Jalnotec.Commerce.Core.ViewModels.Shop;
    using Jalnotec.Commerce.Droid.Activities;
    using Jalnotec.Commerce.Droid.Helpers;
    using MvvmCross;
    using MvvmCross.Platforms.Android;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Plugin.Color.Platforms.Android;
    #pragma warning disable SA1601

    public class PlatformService : IPlatformService
    {
        /// <summary>
        /// The one loading dialog shared by DisplayLoadingIndicator and RemoveLoadingIndicator;
        /// null while no indicator is showing.
        /// </summary>
        private Android.App.AlertDialog progressDialog;
        /// <summary>
        /// Popup menu opened by DisplayToolMenu; null when none is open or after an item was
        /// clicked.
        /// </summary>
        private Android.Widget.PopupMenu sortMenu;
        /// <summary>
        /// Tool menu whose Select receives the clicked item's id; cleared whenever the popup is
        /// replaced or an item is picked.
        /// </summary>
        private IToolMenu sortMenuData;
        /// <summary>
        /// Kept so the handler can be unsubscribed before a programmatic Dismiss, which stops
        /// OnDismissHandler from firing when the menu is replaced or an item is chosen.
        /// </summary>
        private EventHandler<Android.Widget.PopupMenu.DismissEventArgs> sortMenuLastDismissEvent;
        /// <summary>
        /// Inflated with bindings on first use and reused afterwards, as is the quote pricing view
        /// below.
        /// </summary>
        private ProductWarehouseInventoryView productWarehouseInventoryView;
        private QuoteLinePricingView quoteLinePricingView;
        private HomeScreenQuickAction? chosenHomeScreenQuickAction;

        public string ImageNotFoundImagePath => "no_image.svg";
        public event EventHandler<HomeScreenQuickAction?> ChosenHomeScreenQuickActionPropertyChanged;

        public HomeScreenQuickAction? ChosenHomeScreenQuickAction
        {
            get => this.chosenHomeScreenQuickAction;
            // Raises the change event only when the value really differs, so assigning the same
            // action twice notifies listeners once; the new value, possibly null, is passed as the
            // event argument.
            set
            {
                if (this.chosenHomeScreenQuickAction != value)
                {
                    this.chosenHomeScreenQuickAction = value;
                    this.ChosenHomeScreenQuickActionPropertyChanged?.Invoke(this, this.chosenHomeScreenQuickAction);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget alert with one button; exceptions thrown while resolving services or
        /// scheduling the work go to the tracking service instead of the caller.
        /// </summary>
        public void DisplayNoResultAlert(string title, string message, string ok)
        {
            try
            {
                var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                if (activity != null)
                {
                    activity.RunOnUiThread(() =>
                    {
                        var builder = new AlertDialog.Builder(activity, Resource.Style.AppTheme_AlertDialog_Style);
                        builder.SetTitle(title);
                        builder.SetMessage(message);
                        builder.SetCancelable(false);
                        // A null click handler means the button only closes the dialog.
                        builder.SetPositiveButton(ok, (EventHandler<DialogClickEventArgs>)null);
                        var dialog = builder.Create();
                        dialog.Show();
                        // Colors are applied after Show, once the dialog's buttons exist.
                        this.SetDialogColors(dialog);
                    });
                }
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<ITrackingService>().TrackException(ex);
            }
        }

        /// <summary>
        /// The returned task completes with Ok or Cancel when a button is tapped, and is canceled
        /// when there is no activity or setup throws. Because the dialog is not cancelable, only a
        /// button tap completes it, and with cancel null only Ok can.
        /// </summary>
        public Task<AlertAction> DisplayAlertAsync(string title, string message, string ok, string cancel = null)
        {
            var taskCompletionSource = new TaskCompletionSource<AlertAction>();

            try
            {
                var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                if (activity != null)
                {
                    activity.RunOnUiThread(() =>
                    {
                        var builder = new AlertDialog.Builder(activity, Resource.Style.AppTheme_AlertDialog_Style);
                        builder.SetTitle(title);
                        builder.SetMessage(message);
                        builder.SetCancelable(false);
                        builder.SetPositiveButton(
                            ok,
                            (senderAlert, args) =>
                            {
                                // The sender is the dialog itself, so it is dismissed explicitly
                                // before the result is set.
                                if (senderAlert is AlertDialog dialog)
                                {
                                    dialog.Dismiss();
                                }

                                taskCompletionSource.SetResult(AlertAction.Ok);
                            });
                        if (cancel != null)
                        {
                            // The cancel choice uses the neutral button slot and completes the
                            // task with AlertAction.Cancel.
                            builder.SetNeutralButton(
                                cancel,
                                (sender, e) => { taskCompletionSource.SetResult(AlertAction.Cancel); });
                        }

                        var dialog = builder.Create();
                        dialog.Show();
                        this.SetDialogColors(dialog);
                    });
                }
                else
                {
                    // Canceling makes awaiting callers get a TaskCanceledException instead of
                    // waiting on a task that could never complete.
                    taskCompletionSource.SetCanceled();
                }
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<ITrackingService>().TrackException(ex);
                taskCompletionSource.SetCanceled();
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Shows a dialog with the text field from simple_dialog. The callback receives the entered
        /// text on ok, or null on cancel, and the task it returns is not awaited. Input is masked
        /// by default because isSecure defaults to true.
        /// </summary>
        public void DisplayTextFieldAlert(string title, string message, string ok, string cancel = null, Func<string, Task> callback = null, string textFieldPlaceholder = null, string textFieldText = null, bool isSecure = true)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    var input = (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);

                    var customView = input.Inflate(Resource.Layout.simple_dialog, null);
                    var txtTextField = (EditText)customView.FindViewById(Resource.Id.editText);
                    txtTextField.Text = textFieldText;

                    // Starts from plain text and ORs in the password variation only when isSecure
                    // is set.
                    txtTextField.InputType = Android.Text.InputTypes.ClassText;
                    if (isSecure)
                    {
                        txtTextField.InputType = txtTextField.InputType | Android.Text.InputTypes.TextVariationPassword;
                    }

                    // Puts the cursor after any prefilled text so typing appends to it.
                    if (txtTextField.Text.Length > 0)
                    {
                        txtTextField.SetSelection(txtTextField.Text.Length);
                    }

                    var builder = new AlertDialog.Builder(activity, Resource.Style.AppTheme_AlertDialog_Style);
                    builder.SetTitle(title);
                    builder.SetView(customView);
                    builder.SetMessage(message);
                    builder.SetCancelable(false);
                    builder.SetPositiveButton(ok, (senderAlert, args) => { callback?.Invoke(txtTextField?.Text); });
                    if (cancel != null)
                    {
                        builder.SetNeutralButton(cancel, (sender, e) => { callback?.Invoke(null); });
                    }

                    var dialog = builder.Create();
                    // AdjustResize lets the dialog shrink when the soft keyboard appears, instead
                    // of being covered.
                    dialog.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
                    dialog.Show();
                    this.SetDialogColors(dialog);
                });
            }
        }

        public void DisplayToast(string message, double durationSeconds)
        {
            Activity activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    // Uses the application context and a short duration.
                    Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
                });
            }
        }

        public void DisplayLoadingIndicator()
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    var input = (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);

                    var customView = input.Inflate(Resource.Layout.progress_dialog, null);
                    var builder = new AlertDialog.Builder(activity, Resource.Style.AppTheme_AlertDialog_Style);
                    builder.SetView(customView);
                    builder.SetCancelable(false);
                    // Any dialog already showing is dismissed before the reference is replaced, so
                    // repeated calls leave one indicator on screen and none is lost open.
                    this.progressDialog?.Dismiss();
                    this.progressDialog = builder.Create();
                    this.progressDialog.Show();
                });
            }
        }

        public void RemoveLoadingIndicator()
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    // Safe to call when no indicator is shown; the null-conditional makes it a
                    // no-op.
                    this.progressDialog?.Dismiss();
                    this.progressDialog = null;
                });
            }
        }

        /// <summary>
        /// Maps the four root view model types to tabs; any other type is ignored. For example,
        /// typeof(CartViewModel) becomes TabIndex.Cart and then the bottom_nav_cart item.
        /// </summary>
        public void ShowTab(Type viewModelType)
        {
            TabIndex tabIndex;
            if (viewModelType == typeof(ShopViewModel))
            {
                tabIndex = TabIndex.Shop;
            }
            else if (viewModelType == typeof(SearchLandingViewModel))
            {
                tabIndex = TabIndex.Search;
            }
            else if (viewModelType == typeof(AccountViewModel))
            {
                tabIndex = TabIndex.Account;
            }
            else if (viewModelType == typeof(CartViewModel))
            {
                tabIndex = TabIndex.Cart;
            }
            else
            {
                return;
            }

            this.ShowTab(tabIndex);
        }

        public void ShowTab(TabIndex tabIndex)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(async () =>
                {
                    int index;
                    if (tabIndex == TabIndex.Shop)
                    {
                        index = Resource.Id.bottom_nav_shop;
                    }
                    else if (tabIndex == TabIndex.Search)
                    {
                        index = Resource.Id.bottom_nav_search;
                    }
                    else if (tabIndex == TabIndex.Account)
                    {
                        index = Resource.Id.bottom_nav_account;
                    }
                    else if (tabIndex == TabIndex.Cart)
                    {
                        index = Resource.Id.bottom_nav_cart;
                    }
                    else
                    {
                        return;
                    }

                    // Setting SelectedItemId selects the item the same way a tap on it would.
                    if (activity is MainActivity)
                    {
                        activity.FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation).SelectedItemId = index;
                    }
                    else
                    {
                        // When another activity is on top, MainActivity is started with SingleTop
                        // so a copy already on top is reused rather than stacked.
                        var intent = new Intent(activity, typeof(MainActivity));
                        intent.SetFlags(ActivityFlags.SingleTop);
                        activity.StartActivity(intent);

                        // Waits 250 ms for MainActivity to become the top activity, then calls
                        // ShowTab again, which re-resolves the top activity and selects the tab
                        // there.
                        await Task.Delay(250);
                        this.ShowTab(tabIndex);
                    }
                });
            }
        }

        public void DisplayUrl(string urlPath)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    // MakeValidUrl normalizes the path; a null or empty result means nothing is
                    // opened.
                    string parsedUrl = urlPath.MakeValidUrl();
                    if (!string.IsNullOrEmpty(parsedUrl))
                    {
                        var uri = Android.Net.Uri.Parse(parsedUrl);
                        // This is the standard ACTION_VIEW intent, so the system picks an app that
                        // can show the URI.
                        var viewIntent = new Intent("android.intent.action.VIEW");
                        viewIntent.SetFlags(ActivityFlags.NewTask);
                        viewIntent.SetData(Android.Net.Uri.Parse(parsedUrl));
                        try
                        {
                            activity?.StartActivity(viewIntent);
                        }
                        catch (ActivityNotFoundException ex)
                        {
                            // When no app can handle the URI, the exception message is shown as a
                            // toast instead of crashing.
                            this.DisplayToast(ex.Message, 3);
                        }
                    }
                });
            }
        }

        private void SetDialogColors(AlertDialog dialog)
        {
            AlertDialogHelper.SetColor(dialog, AppColors.PrimaryColor.ToNativeColor());
        }

        /// <summary>
        /// Shows a popup menu for the tool menu. Any previous popup is torn down first, with its
        /// dismiss handler removed before Dismiss so the old menu's OnDismissHandler does not run.
        /// Without an anchorView, the menu anchors at top-right on the FrameLayout that ViewHelper
        /// finds under content_root_relative.
        /// </summary>
        public void DisplayToolMenu(IToolMenu toolMenu, object anchorView = null)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    if (this.sortMenu != null)
                    {
                        this.sortMenu.DismissEvent -= this.sortMenuLastDismissEvent;
                        this.sortMenuLastDismissEvent = null;
                        this.sortMenu.Dismiss();
                        this.sortMenu.MenuItemClick -= this.SortMenuItemClick;
                        this.sortMenu = null;
                    }

                    this.sortMenuData = null;

                    var anchor = anchorView as Android.Views.View;
                    if (anchor == null)
                    {
                        var rootView = activity.FindViewById(Jalnotec.Commerce.Droid.Resource.Id.content_root_relative);
                        anchor = Jalnotec.Commerce.Droid.Helpers.ViewHelper.GetViewByType(rootView, typeof(Android.Widget.FrameLayout));
                        this.sortMenu = new PopupMenu(activity, anchor, Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Right);
                    }
                    else
                    {
                        this.sortMenu = new PopupMenu(activity, anchor);
                    }

                    this.sortMenuData = toolMenu;
                    // The title, when present, becomes a disabled item in group 0 with id -1,
                    // drawn in the placeholders color; the offset pushes the real items after it.
                    var titleOffset = 0;
                    if (!string.IsNullOrEmpty(toolMenu.Title))
                    {
                        var titleMenu = this.sortMenu.Menu.Add(0, -1, 0, toolMenu.Title);
                        var titleColor = new Android.Graphics.Color(ContextCompat.GetColor(Application.Context, Resource.Color.placeholders));
                        this.SetupMenuItem(titleMenu, titleColor);
                        titleMenu.SetEnabled(false);
                        titleOffset++;
                    }

                    // Each item's id is its index in Items, which is what Select receives, and its
                    // order follows the title. For example, with a title and three items, the
                    // title has order 0 and the items get ids 0, 1, 2 with orders 1, 2, 3.
                    // Selected items are drawn in the primary color.
                    for (var i = 0; i < toolMenu.Items.Count; i++)
                    {
                        var item = toolMenu.Items[i];
                        var menuItem = this.sortMenu.Menu.Add(1, i, titleOffset, item.Title);
                        if (item.IsSelected)
                        {
                            this.SetupMenuItem(menuItem, AppColors.PrimaryColor.ToNativeColor());
                        }

                        titleOffset++;
                    }

                    this.sortMenu.MenuItemClick += this.SortMenuItemClick;

                    // The handler is stored in the field so a later replace or item click can
                    // unsubscribe it.
                    this.sortMenuLastDismissEvent = (sender, eventArgs) => { toolMenu.OnDismissHandler?.Invoke(); };
                    this.sortMenu.DismissEvent += this.sortMenuLastDismissEvent;

                    this.sortMenu.Show();
                });
            }
        }

        /// <summary>
        /// Removes the dismiss handler before dismissing, so picking an item calls Select but not
        /// OnDismissHandler. The disabled title item cannot be clicked, so its id -1 does not reach
        /// Select.
        /// </summary>
        private void SortMenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs args)
        {
            this.sortMenu.DismissEvent -= this.sortMenuLastDismissEvent;
            this.sortMenuLastDismissEvent = null;
            this.sortMenu.Dismiss();
            this.sortMenu.MenuItemClick -= this.SortMenuItemClick;
            this.sortMenu = null;
            this.sortMenuData?.Select(args.Item.ItemId);
            this.sortMenuData = null;
        }

        private void SetupMenuItem(IMenuItem item, Android.Graphics.Color color)
        {
            // Wraps the current title in a spannable and colors its full length, from 0 to
            // Length().
            var menuItemTitle = new Android.Text.SpannableString(item.TitleFormatted);
            menuItemTitle.SetSpan(new Android.Text.Style.ForegroundColorSpan(color), 0, menuItemTitle.Length(), 0);
            item.SetTitle(menuItemTitle);
        }

        /// <summary>
        /// Opens general or location settings with request code 0; any other option does nothing.
        /// </summary>
        public void GoTo(AppGoToOptions goToApp)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    if (goToApp == AppGoToOptions.Settings)
                    {
                        activity.StartActivityForResult(new Intent(Settings.ActionSettings), 0);
                    }
                    else if (goToApp == AppGoToOptions.LocationSettings)
                    {
                        activity.StartActivityForResult(new Intent(Settings.ActionLocationSourceSettings), 0);
                    }
                });
            }
        }

        public void ChangeHomeScreenQuickActionAvailability(HomeScreenQuickAction action, bool isAvailable)
        {
            // iOS specific
        }

        /// <summary>
        /// Casts the top activity to MvxActivity, so it needs one to be on top. A reused view still
        /// attached to a parent is detached first so Show can attach it again. When opening, the
        /// view is shown over the window's root view and then bound to the given view model;
        /// otherwise it is hidden.
        /// </summary>
        public void DisplayWarehouseInventory(bool isOpen, ProductWarehouseInventoryViewModel productWarehouseInventoryViewModel)
        {
            var mvxActivity = (MvvmCross.Platforms.Android.Views.MvxActivity)Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (this.productWarehouseInventoryView == null)
            {
                this.productWarehouseInventoryView = (ProductWarehouseInventoryView)mvxActivity.BindingInflate(Resource.Layout.product_warehouse_inventory_view, null, false);
            }
            else
            {
                if (this.productWarehouseInventoryView.Parent is Android.Views.ViewGroup parent)
                {
                    parent.RemoveView(this.productWarehouseInventoryView);
                }
            }

            if (isOpen)
            {
                this.productWarehouseInventoryView.Show(mvxActivity.Window.DecorView.RootView);
                this.productWarehouseInventoryView.DataContext = productWarehouseInventoryViewModel;
            }
            else
            {
                this.productWarehouseInventoryView.Hide();
            }
        }

        public void UpdateAppTintColor()
        {
            try
            {
                var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                if (activity != null)
                {
                    // Recreate rebuilds the top activity and its views; failures are tracked and
                    // not rethrown.
                    activity.Recreate();
                }
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<ITrackingService>().TrackException(ex);
            }
        }

        /// <summary>
        /// Works the same way as DisplayWarehouseInventory, but always shows the view: it is
        /// inflated once, detached from any old parent, shown over the root view, then bound.
        /// </summary>
        public void DisplayQuotePricing(QuoteLinePricingViewModel quoteLinePricingViewModel)
        {
            var mvxActivity = (MvvmCross.Platforms.Android.Views.MvxActivity)Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (this.quoteLinePricingView == null)
            {
                this.quoteLinePricingView = (QuoteLinePricingView)mvxActivity.BindingInflate(Resource.Layout.quote_pricing_view, null, false);
            }
            else
            {
                if (this.quoteLinePricingView.Parent is Android.Views.ViewGroup parent)
                {
                    parent.RemoveView(this.quoteLinePricingView);
                }
            }

            this.quoteLinePricingView.Show(mvxActivity.Window.DecorView.RootView);
            this.quoteLinePricingView.DataContext = quoteLinePricingViewModel;
        }
    }
}
