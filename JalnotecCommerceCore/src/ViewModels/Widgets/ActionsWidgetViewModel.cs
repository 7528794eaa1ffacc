/*
 * Turns a content-managed actions widget into bound sections and runs the chosen action.
 * Initialize calls UpdateDataSource, which drops null and Unknown actions and, while nobody is
 * signed in, every type in SignedInOnlyActions. It then wraps each remaining action in an
 * ActionViewModel whose SelectCommand leads to SelectAction, as SelectActionCommand does.
 * SelectAction switches on the type: most types open a screen, three call delegates the hosting
 * screen must set before a tap, and two are developer tools. ReloadLocalization changes titles on
 * the existing sections without rebuilding them, and any failure is recorded rather than thrown.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Brand;
    using Jalnotec.Commerce.Core.ViewModels.Cart;
    using Jalnotec.Commerce.Core.ViewModels.Categories;
    using Jalnotec.Commerce.Core.ViewModels.Dealers;
    using Jalnotec.Commerce.Core.ViewModels.Invoice;
    using Jalnotec.Commerce.Core.ViewModels.Order;
    using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
    using Jalnotec.Commerce.Core.ViewModels.Quote;
    using Jalnotec.Commerce.Core.ViewModels.SavedPayments;
    using Jalnotec.Commerce.Core.ViewModels.Settings;
    using Jalnotec.Commerce.Core.ViewModels.VMI;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Widget of content-managed actions: each action opens its screen (categories, brands,
    /// orders, invoices, quotes, lists, saved orders and payments, dealers, VMI with its count and
    /// create-order screens, settings, quick order) or asks the hosting screen to change customer, sign out or show the page on the
    /// website. Actions that need a signed-in user are left out while nobody is signed in, and a
    /// widget left with no actions has no sections.
    /// </summary>
    public class ActionsWidgetViewModel : WidgetViewModel
    {
        /// <summary>
        /// A screen that can open its own page on the website.
        /// </summary>
        public interface IWebsiteViewable
        {
            /// <summary>
            /// Called with no arguments and not awaited when the ViewOnWebsite action is chosen.
            /// </summary>
            void ViewOnWebsite();
        }

        /// <summary>
        /// A screen that can sign the user out (after asking).
        /// </summary>
        public interface ISignOutable
        {
            /// <summary>
            /// Awaited by SelectAction, so an exception here ends up in its catch and is recorded.
            /// </summary>
            Task SignOut();
        }

        /// <summary>
        /// A screen that can start the change of bill-to and ship-to.
        /// </summary>
        public interface ICustomerChangable
        {
            /// <summary>
            /// Called synchronously; SelectAction does not wait for the change to finish.
            /// </summary>
            void ChangeCustomer();
        }

        /// <summary>
        /// Developer actions are not content-managed and have no translated titles.
        /// </summary>
        private const string PostCrashLogTitle = "Post Crash Log";
        private const string DeveloperSettingsTitle = "Developer Settings";

        /// <summary>
        /// Eleven types hidden while nobody is signed in. Categories, Brands, Dealers, Settings,
        /// QuickOrder, ViewOnWebsite and the developer actions are not in it and are always shown.
        /// </summary>
        private static readonly HashSet<ActionType> SignedInOnlyActions = new HashSet<ActionType>
        {
            ActionType.Orders,
            ActionType.Invoices,
            ActionType.Quotes,
            ActionType.WishLists,
            ActionType.SavedOrders,
            ActionType.SavedPayments,
            ActionType.Vmi,
            ActionType.CountInventory,
            ActionType.CreateOrder,
            ActionType.ChangeCustomer,
            ActionType.SignOut
        };

        private readonly IPlatformService platformService;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Used only to check that a VMI location is chosen before the count or create-order
        /// screens.
        /// </summary>
        private readonly IVmiService vmiService;

        private ActionsWidget widget;
        private MvxObservableCollection<ActionsSectionViewModel> actionsSectionList;
        /// <summary>
        /// Created on first read, so every binding gets the same command instance.
        /// </summary>
        private MvxAsyncCommand<ActionViewModel> selectActionCommand;

        public ActionsWidgetViewModel(IMvxNavigationService navigationService,
                                      ITrackingService trackingService,
                                      IPlatformService platformService,
                                      IAuthenticationService authenticationService,
                                      IVmiService vmiService)
            : base(navigationService, trackingService)
        {
            this.platformService = platformService;
            this.authenticationService = authenticationService;
            this.vmiService = vmiService;
        }

        /// <summary>
        /// Hides the base Widget. The sections are built from it on Initialize.
        /// </summary>
        public new ActionsWidget Widget
        {
            get => this.widget;
            set
            {
                this.widget = value;
                // Also sets the base property, so the base class sees the same widget.
                base.Widget = value;
            }
        }

        /// <summary>
        /// Set by the hosting screen every time it builds the layout.
        /// </summary>
        public IWebsiteViewable ViewOnWebsiteDelegate { get; set; }

        /// <summary>
        /// While null, the ChangeCustomer action does nothing when tapped.
        /// </summary>
        public ICustomerChangable ChangeCustomerDelegate { get; set; }

        /// <summary>
        /// While null, the SignOut action does nothing when tapped.
        /// </summary>
        public ISignOutable SignOutDelegate { get; set; }

        /// <summary>
        /// One section holding the shown actions in the widget's layout; empty when no action is
        /// shown.
        /// </summary>
        public MvxObservableCollection<ActionsSectionViewModel> ActionsSectionList
        {
            get => this.actionsSectionList;
            set
            {
                // Replaced whole on each build, raising one change for the bound list.
                this.actionsSectionList = value;
                this.RaisePropertyChanged(() => this.ActionsSectionList);
            }
        }

        public MvxAsyncCommand<ActionViewModel> SelectActionCommand
        {
            get
            {
                // Its parameter is the tapped ActionViewModel; SelectAction ignores a null
                // parameter.
                this.selectActionCommand = this.selectActionCommand ?? new MvxAsyncCommand<ActionViewModel>(this.SelectAction);
                return this.selectActionCommand;
            }
        }

        /// <summary>
        /// Runs on every layout build, so the shown actions follow the current sign-in state.
        /// </summary>
        public override async Task Initialize()
        {
            // Base initialization runs first, then the sections are built from the widget that is
            // set now.
            await base.Initialize();
            await this.UpdateDataSource();
        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Before the first build there are no sections to give new titles.
            if (this.ActionsSectionList == null)
            {
                return;
            }

            foreach (var section in this.ActionsSectionList)
            {
                // Reads the widget's title again, so it follows the new language; null when the
                // widget or its title is missing.
                section.Title = this.Widget?.Title?.Localized();
                foreach (var action in section.Actions)
                {
                    // Uses the same rule as on creation: the content's title first, else the
                    // type's app title.
                    action.Title = this.TitleForAction(action.Action);
                }
            }
        }

        private async Task UpdateDataSource()
        {
            try
            {
                var sections = new MvxObservableCollection<ActionsSectionViewModel>();
                // A null widget or action list gives null here, and the section list is then left
                // empty.
                var actions = this.Widget?.Actions?.Where(a => a != null && a.Type != ActionType.Unknown).ToList();

                if (actions != null && actions.Count > 0)
                {
                    // Asked once per build; every action is filtered against this one answer.
                    var isAuthenticated = await this.authenticationService.IsAuthenticatedAsync();
                    // For example, signed out with Categories, Orders and SignOut gives one
                    // action, Categories; signed in gives all three.
                    var shownActions = actions
                        .Where(a => isAuthenticated || !SignedInOnlyActions.Contains(a.Type))
                        .Select(this.CreateActionViewModel)
                        .ToList();

                    // When every action is filtered out, no section is added, so the list stays
                    // empty.
                    if (shownActions.Count > 0)
                    {
                        sections.Add(new ActionsSectionViewModel
                        {
                            Title = this.Widget.Title?.Localized(),
                            Layout = this.Widget.Layout,
                            Actions = new MvxObservableCollection<ActionViewModel>(shownActions)
                        });
                    }
                }

                this.ActionsSectionList = sections;
            }
            catch (Exception exception)
            {
                // A failure leaves the widget without sections, so the screen drops it.
                this.trackingService.TrackException(exception);
                this.ActionsSectionList = new MvxObservableCollection<ActionsSectionViewModel>();
            }
            finally
            {
                // Cleared after both success and failure.
                this.IsLoading = false;
            }
        }

        private ActionViewModel CreateActionViewModel(ActionsWidget.Action action)
        {
            var viewModel = new ActionViewModel(action)
            {
                Title = this.TitleForAction(action),
                Icon = action.Icon
            };
            // Set after construction because the lambda must hold the finished view model, which
            // SelectAction then receives.
            viewModel.SelectCommand = new MvxAsyncCommand(() => this.SelectAction(viewModel));
            return viewModel;
        }

        /// <summary>
        /// The content's own title wins; without one, each type has its app title.
        /// </summary>
        private string TitleForAction(ActionsWidget.Action action)
        {
            if (!string.IsNullOrEmpty(action.Title))
            {
                // The content title is itself looked up in the localization, so it changes with
                // the language.
                return action.Title.Localized();
            }

            switch (action.Type)
            {
                case ActionType.Categories:
                    return LocalizationConstants.Keyword.ShopCategories.Localized();
                case ActionType.Brands:
                    return LocalizationConstants.Keyword.ShopBrands.Localized();
                case ActionType.Orders:
                    return LocalizationConstants.Keyword.Orders.Localized();
                case ActionType.Invoices:
                    return LocalizationConstants.Keyword.Invoices.Localized();
                case ActionType.Quotes:
                    return LocalizationConstants.Keyword.MyQuotes.Localized();
                case ActionType.WishLists:
                    return LocalizationConstants.Keyword.Lists.Localized();
                case ActionType.SavedOrders:
                    return LocalizationConstants.Keyword.SavedOrders.Localized();
                case ActionType.SavedPayments:
                    return LocalizationConstants.Keyword.MySavedPayments.Localized();
                case ActionType.Dealers:
                    return LocalizationConstants.Keyword.LocationFinder.Localized();
                case ActionType.Vmi:
                    return LocalizationConstants.Keyword.VendorManagedInventory.Localized();
                case ActionType.CountInventory:
                    return LocalizationConstants.Keyword.CountInventory.Localized();
                case ActionType.CreateOrder:
                    return LocalizationConstants.Keyword.CreateOrder.Localized();
                case ActionType.Settings:
                    return LocalizationConstants.Keyword.Settings.Localized();
                case ActionType.QuickOrder:
                    return LocalizationConstants.Keyword.QuickOrder.Localized();
                case ActionType.ChangeCustomer:
                    return LocalizationConstants.Keyword.ChangeCustomer.Localized();
                case ActionType.SignOut:
                    return LocalizationConstants.Keyword.SignOut.Localized();
                case ActionType.ViewOnWebsite:
                    // The account page gets its own text; every other page type uses the general
                    // one.
                    return this.PageContentType == ContentType.Account
                        ? LocalizationConstants.Keyword.ViewAccountOnWebsite.Localized()
                        : LocalizationConstants.Keyword.ViewOnWebsite.Localized();
                case ActionType.PostCrashLog:
                    return PostCrashLogTitle;
                case ActionType.DeveloperSettings:
                    return DeveloperSettingsTitle;
                default:
                    // Types with no case here get an empty title; Unknown would too, but
                    // UpdateDataSource drops it before this is called.
                    return string.Empty;
            }
        }

        private async Task SelectAction(ActionViewModel actionViewModel)
        {
            // A null parameter, as SelectActionCommand can get from a binding, does nothing.
            if (actionViewModel == null)
            {
                return;
            }

            try
            {
                // A type with no case here, Unknown included, does nothing.
                switch (actionViewModel.Type)
                {
                    case ActionType.Categories:
                        await this.navigationService.Navigate<TopCategoryViewModel>();
                        break;
                    case ActionType.Brands:
                        await this.navigationService.Navigate<BrandListViewModel>();
                        break;
                    case ActionType.Orders:
                        await this.navigationService.Navigate<OrderListViewModel>();
                        break;
                    case ActionType.Invoices:
                        await this.navigationService.Navigate<InvoiceViewModel>();
                        break;
                    case ActionType.Quotes:
                        await this.navigationService.Navigate<QuoteViewModel>();
                        break;
                    case ActionType.WishLists:
                        await this.navigationService.Navigate<WishListCollectionViewModel>();
                        break;
                    case ActionType.SavedOrders:
                        await this.navigationService.Navigate<SavedOrdersViewModel>();
                        break;
                    case ActionType.SavedPayments:
                        await this.navigationService.Navigate<SavedPaymentsViewModel>();
                        break;
                    case ActionType.Dealers:
                        await this.navigationService.Navigate<DealerLocationFinderViewModel>();
                        break;
                    case ActionType.Vmi:
                        await this.navigationService.Navigate<VmiMainViewModel>();
                        break;
                    case ActionType.CountInventory:
                    case ActionType.CreateOrder:
                        // Both screens work on the current location, so one must be chosen first.
                        if (this.vmiService.CurrentVmiLocation == null)
                        {
                            // Without a location the user gets a toast and stays on this screen.
                            this.platformService.DisplayToast(LocalizationConstants.Keyword.SelectLocation.Localized());
                            break;
                        }

                        // One navigation call for both types; the type decides the screen.
                        await this.navigationService.Navigate(actionViewModel.Type == ActionType.CountInventory
                            ? typeof(VmiQuickCountViewModel)
                            : typeof(VmiQuickCreateViewModel));
                        break;
                    case ActionType.Settings:
                        await this.navigationService.Navigate<SettingsViewModel>();
                        break;
                    case ActionType.QuickOrder:
                        await this.navigationService.Navigate(typeof(QuickOrderViewModel));
                        break;
                    case ActionType.ChangeCustomer:
                        // Left to the hosting screen; with no delegate set, nothing happens.
                        this.ChangeCustomerDelegate?.ChangeCustomer();
                        break;
                    case ActionType.SignOut:
                        if (this.SignOutDelegate != null)
                        {
                            // Awaited, so an error thrown while signing out is recorded below.
                            await this.SignOutDelegate.SignOut();
                        }
                        break;
                    case ActionType.ViewOnWebsite:
                        this.ViewOnWebsiteDelegate?.ViewOnWebsite();
                        break;
                    case ActionType.PostCrashLog:
                        // Sends a report through the crash reporting of the tracking service, to
                        // check that reports arrive.
                        this.trackingService.TrackException(new InvalidOperationException("Crash log posted from the developer actions."));
                        // The toast tells the user the report was sent.
                        this.platformService.DisplayToast(PostCrashLogTitle);
                        break;
                    case ActionType.DeveloperSettings:
                        // Unlike the Settings action, which opens SettingsViewModel, this calls
                        // the platform service's GoTo with its Settings option.
                        this.platformService.GoTo(AppGoToOptions.Settings);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Navigation and delegate failures are recorded and not rethrown, so the command
                // always completes.
                this.trackingService.TrackException(exception);
            }
        }
    }
}
