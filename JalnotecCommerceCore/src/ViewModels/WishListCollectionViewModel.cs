/*
 * Shows the wish lists returned by the wish list service as a paged, searchable and sortable
 * collection, and sends per-list actions (open, delete, leave, add all to cart, create) to
 * services, dialogs and navigation. Initialize builds the search bar, loads the wish list settings
 * and then loads the first page. Every later change of search text or sort order goes through
 * ReloadWishLists, which clears ModelList, resets CurrentPage to 1 and calls LoadWishLists;
 * LoadMore fetches further pages with the same sort order and search text. Each fetched WishList
 * is wrapped in an item view model that receives the shared WishListSettings, so the settings must
 * load before the lists. A flag in navigation state lets other screens ask for a reload when this
 * view appears again.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Attributes;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Base;
    using MvvmCross.Commands;

    public class WishListCollectionViewModel : PagingViewModelBase<WishList, WishListCollectionItemViewModel>
    {
        private readonly IWishListService wishListService;

        private readonly ILocatorService locatorService;

        private readonly INavigationState navigationState;

        private readonly ICartService cartService;

        /// <summary>
        /// Search text of the last executed search; null until the first search. Every page load
        /// passes it on, so paging stays inside the current search results, and it also feeds
        /// NoSearchResultsFound.
        /// </summary>
        private string currentSearchText;

        /// <summary>
        /// Created lazily by ShowSortMenu and released in ViewDisappeared, so its event handlers
        /// are attached only while the view is showing.
        /// </summary>
        private SortToolMenu<WishListSortOrder> sortToolMenu;
        
        /// <summary>
        /// Assigned by LoadSettings, which always leaves an instance here. The delete, leave and
        /// create checks read it, and each item view model receives it in ConvertToViewModel.
        /// </summary>
        public WishListSettings WishListSettings;
        private string noWishListsFoundInfoText;
        private bool noListsAvailable;
        private WishListSortOrder currentSortOrder;
        private MvxCommand<WishListCollectionItemViewModel> deleteWishListCommand;
        private MvxAsyncCommand<WishListCollectionItemViewModel> addWishListToCartCommand;
        private MvxCommand<WishListCollectionItemViewModel> leaveWishListCommand;
        private MvxCommand<WishListCollectionItemViewModel> selectWishListCommand;
        private MvxCommand<object> sortCommand;
        private SearchBarViewModel searchBarViewModel;
        private MvxAsyncCommand<string> searchCommand;

        protected override string WebsitePath => "redirectto/MyListsPage";

        protected override string ScreenName => AnalyticsConstants.ScreenNameLists;

        /// <summary>
        /// Built in the constructor through the base class helper and exposed for the view to bind.
        /// </summary>
        public MvxAsyncCommand<WishListCollectionItemViewModel> WishListAppearingCommand { get; private set; }

        public string NoWishListsFoundInfoText
        {
            get => this.noWishListsFoundInfoText;
            set
            {
                this.noWishListsFoundInfoText = value;
                this.RaisePropertyChanged(nameof(this.NoWishListsFoundInfoText));
            }
        }

        public bool NoListsAvailable
        {
            get => this.noListsAvailable;
            set
            {
                this.noListsAvailable = value;
                // True only when the list is empty and a search is active, either the last
                // executed text or text still typed in the search bar. For example, zero results
                // with currentSearchText "abc" gives true and shows the no-results state; zero
                // results with no text gives false and shows the plain empty state.
                this.NoSearchResultsFound = this.noListsAvailable && (!string.IsNullOrEmpty(this.currentSearchText) || !string.IsNullOrEmpty(this.SearchBarViewModel?.SearchQuery));
                this.RaisePropertyChanged(() => this.NoListsAvailable);
            }
        }

        public WishListSortOrder CurrentSortOrder
        {
            get => this.currentSortOrder;
            set
            {
                // Assigning the current value does nothing. A new value tracks a sort event
                // carrying the chosen option, stores the value and reloads from page 1. Initialize
                // sets Created through this setter, so that call reloads and tracks only when the
                // field holds a different value.
                if (this.currentSortOrder != value)
                {
                    // Track
                    var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventSort, AnalyticsConstants.ScreenNameSortSelection)
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceType, this.ScreenName)
                        .WithProperty(AnalyticsConstants.EventPropertySortOption, SortOrderAttribute.GetSortOrderValue(value));

                    this.trackingService.TrackEvent(analyticsEvent);
                    this.currentSortOrder = value;
                    // A setter cannot await, so the reload keeps running after the setter returns.
                    this.ReloadWishLists();
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its backing field, so every
        /// binding receives the same instance.
        /// </summary>
        public MvxCommand<WishListCollectionItemViewModel> DeleteWishListCommand =>
            this.deleteWishListCommand ?? (this.deleteWishListCommand = new MvxCommand<WishListCollectionItemViewModel>(this.DeleteWishList));

        public MvxAsyncCommand<WishListCollectionItemViewModel> AddWishListToCartCommand =>
            this.addWishListToCartCommand ?? (this.addWishListToCartCommand =
                new MvxAsyncCommand<WishListCollectionItemViewModel>(this.AddWishListToCart));

        public MvxCommand<WishListCollectionItemViewModel> LeaveWishListCommand =>
            this.leaveWishListCommand ?? (this.leaveWishListCommand = new MvxCommand<WishListCollectionItemViewModel>(this.LeaveWishList));

        public MvxCommand<WishListCollectionItemViewModel> SelectWishListCommand =>
            this.selectWishListCommand ?? (this.selectWishListCommand = new MvxCommand<WishListCollectionItemViewModel>(this.SelectWishList));

        public MvxCommand<object> SortCommand =>
            this.sortCommand ?? (this.sortCommand = new MvxCommand<object>(this.ShowSortMenu));

        public SearchBarViewModel SearchBarViewModel
        {
            get => this.searchBarViewModel;

            set
            {
                this.searchBarViewModel = value;
                this.RaisePropertyChanged(() => this.SearchBarViewModel);
            }
        }

        public MvxAsyncCommand<string> SearchCommand =>
            this.searchCommand ??
            (this.searchCommand =
                new MvxAsyncCommand<string>(this.SearchRequested));

        /// <summary>
        /// Keeps the four services this class uses directly; the remaining dependencies go to the
        /// paging base class.
        /// </summary>
        public WishListCollectionViewModel(IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService, IPlatformService platformService, MvvmCross.Navigation.IMvxNavigationService navigationService, IWishListService wishListService, ISettingsService settingsService, ILocatorService locatorService,
            INavigationState navigationState, ICartLineService cartLineService, ILocalStorageService localStorageService, ICartService cartService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.wishListService = wishListService;
            this.locatorService = locatorService;
            this.navigationState = navigationState;
            this.cartService = cartService;
            this.WishListAppearingCommand = this.CreateModelAppearingCommand();
        }

        public override async Task Initialize()
        {
            // Drops any leftover reload request, so ViewAppearing does not reload straight after
            // this initial load.
            this.navigationState.Remove(CoreConstants.WishListsShouldReloadKey);

            this.CurrentSortOrder = WishListSortOrder.Created;
            this.HasOverflowMenu = true;
            this.IsLoading = true;
            // The search bar is created before any load, because the NoListsAvailable setter and
            // the finally block of LoadWishLists read it.
            this.SearchBarViewModel = new SearchBarViewModel
            {
                SortCommand = this.SortCommand,
                OverflowCommand = this.OverflowMenuCommand,
                SearchHint = LocalizationConstants.Keyword.Search.Localized(),
                SearchCommand = this.SearchCommand
            };

            // Settings load before the lists because ConvertToViewModel passes WishListSettings to
            // every item.
            await base.Initialize();
            await this.LoadSettings();
            await this.ReloadWishLists();

            // When no list arrived and the device is offline, the offline message replaces the
            // empty list.
            if (this.ModelList == null && this.IsOffline)
            {
                this.ShowOfflineMessage = true;
            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // Unsubscribing first means repeated ViewCreated calls leave exactly one handler
            // attached.
            this.SearchBarViewModel.OnSearchQueryChanged -= this.OnSearchQueryChanged;
            this.SearchBarViewModel.OnSearchQueryChanged += this.OnSearchQueryChanged;
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            // Another screen can store a bool under this key. True reloads from page 1, and the
            // key is removed either way, so each request is acted on once.
            if (this.navigationState.TryGetValue(CoreConstants.WishListsShouldReloadKey, out var shouldReload))
            {
                if ((bool)shouldReload)
                {
                    await this.ReloadWishLists();
                }

                this.navigationState.Remove(CoreConstants.WishListsShouldReloadKey);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Tracks a screen view every time the view appears, not only on the first display.
            AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName);
            this.trackingService.TrackEvent(analyticsEvent);
        }

        protected override void ReloadLocalization()
        {
            this.Title = LocalizationConstants.Keyword.Lists.Localized();
            this.NoWishListsFoundInfoText = LocalizationConstants.Keyword.NoListsAvailable.Localized();
            // The search bar can still be null here when localization reloads before Initialize
            // has created it.
            if (this.SearchBarViewModel != null)
            {
                this.SearchBarViewModel.Title = this.Title;
                this.SearchBarViewModel.SearchHint = LocalizationConstants.Keyword.Search.Localized();
            }
        }

        /// <summary>
        /// Called by the paging base for the next page. It neither clears ModelList nor resets
        /// CurrentPage, so the request uses whatever page the base has set.
        /// </summary>
        protected override async Task LoadMore()
        {
            await this.LoadWishLists(this.CurrentSortOrder, this.currentSearchText);
        }

        /// <summary>
        /// A null result becomes a default settings object. On an exception the current settings
        /// are kept, or a default is used if there are none, and a data error popup is shown, so
        /// later code can always read the settings.
        /// </summary>
        private async Task LoadSettings()
        {
            try
            {
                var wishListSettings = await this.settingsService.GetWishListSettingAsync();
                this.WishListSettings = wishListSettings ?? new WishListSettings();
            }
            catch (Exception ex)
            {
                this.trackingService.TrackException(ex);
                this.WishListSettings = this.WishListSettings ?? new WishListSettings();
                this.DisplayDataErrorPopup();
            }
        }

        /// <summary>
        /// Entry point for every full refresh: sort change, search, deletion, creation and the
        /// reload flag.
        /// </summary>
        private async Task ReloadWishLists()
        {
            this.ModelList?.Clear();
            this.CurrentPage = 1;
            await this.LoadWishLists(this.CurrentSortOrder, this.currentSearchText);
        }

        private async Task LoadWishLists(WishListSortOrder sortOrder, string searchText = null)
        {
            // The first page shows the full loading state and clears the no-results flag; later
            // pages show only the bottom spinner below the lists already loaded.
            if (this.CurrentPage == 1)
            {
                this.IsLoading = true;
                this.NoSearchResultsFound = false;
            }
            else
            {
                this.ShowBottomLoadingSpinner = true;
            }

            var resultsCount = 0;
            var apiCallIsSuccessful = false;

            try
            {
                // Requests page CurrentPage with DefaultPageSize items, filtered by searchText and
                // ordered by sortOrder.
                var wishListResult =
                    await this.wishListService.GetWishLists(this.CurrentPage, DefaultPageSize, sortOrder, searchText);

                // A null result or null collection counts as a failure: an error popup is shown,
                // plus the offline message only when this was the first page.
                if (wishListResult?.WishListCollection != null)
                {
                    var viewModels = await this.ConvertToViewModels(wishListResult.WishListCollection);
                    this.UpdateModelList(viewModels, wishListResult.Pagination);
                }
                else
                {
                    this.DisplayDataErrorPopup();

                    if (this.CurrentPage == 1 && this.IsOffline)
                    {
                        this.ShowOfflineMessage = true;
                    }
                }

                // Counts only the page just fetched. For example, 3 lists gives resultsCount 3,
                // NoListsAvailable false and apiCallIsSuccessful true; a null collection gives 0,
                // true and false.
                resultsCount = wishListResult?.WishListCollection?.Count ?? 0;
                this.NoListsAvailable = resultsCount == 0;
                apiCallIsSuccessful = wishListResult?.WishListCollection != null;
            }
            catch (Exception ex)
            {
                this.trackingService.TrackException(ex);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                // Runs on every path, so the spinners always stop and sorting is turned off while
                // a search shows no results.
                this.ClearLoadingSpinners();
                if (this.SearchBarViewModel != null)
                {
                    this.SearchBarViewModel.SortingEnabled = !this.NoSearchResultsFound;
                }

                // Tracks search results for any load with non-null search text, an empty string
                // included. This covers later pages and reloads caused by sorting during a search.
                if (searchText != null)
                {
                    AnalyticsEvent searchResultsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewSearchResults, this.ScreenName)
                        .WithProperty(AnalyticsConstants.EventPropertySearchTerm, searchText)
                        .WithProperty(AnalyticsConstants.EventPropertyResultsCount, resultsCount.ToString())
                        .WithProperty(AnalyticsConstants.EventPropertySuccessful, apiCallIsSuccessful.ToString());
                    this.trackingService.TrackEvent(searchResultsEvent);
                }
            }
        }

        /// <summary>
        /// Converts the lists one at a time, awaiting each item's initialization, so the items keep
        /// the service's order.
        /// </summary>
        private async Task<List<WishListCollectionItemViewModel>> ConvertToViewModels(IList<WishList> wishLists)
        {
            var viewModels = new List<WishListCollectionItemViewModel>();

            foreach (var wishList in wishLists)
            {
                var viewModel = await this.ConvertToViewModel(wishList);
                viewModels.Add(viewModel);
            }

            return viewModels;
        }

        private async Task<WishListCollectionItemViewModel> ConvertToViewModel(WishList wishList)
        {
            // Each item is resolved through the locator, prepared with its list and the shared
            // settings, and fully initialized before it is returned.
            var vm = this.locatorService.Construct<WishListCollectionItemViewModel>();
            vm.Prepare(new WishListCollectionItemViewModelParameter
            {
                WishList = wishList,
                WishListSettings = this.WishListSettings
            });
            await vm.Initialize();
            return vm;
        }

        public void DeleteWishList(WishListCollectionItemViewModel wishListItemViewModel)
        {
            // Ignores null items, shared lists and the case where editing is not allowed.
            // Otherwise it tracks the request and shows the confirmation, which performs the
            // deletion only if the user confirms. The confirmation task is not awaited here.
            if (wishListItemViewModel == null || wishListItemViewModel.WishList.IsSharedList || this.WishListSettings.AllowEditingOfWishLists == false)
            {
                return;
            }

            AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventDeleteList, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, wishListItemViewModel.WishList.Id.ToString());
            this.trackingService.TrackEvent(analyticsEvent);

            this.DisplayDeleteListConfirmationAlert(wishListItemViewModel.WishList);
        }

        public void LeaveWishList(WishListCollectionItemViewModel wishListItemViewModel)
        {
            // Online status is checked first, so an offline device gets the offline popup even for
            // a list that could not be left.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            if (wishListItemViewModel?.WishList == null)
            {
                return;
            }

            // Only shared lists can be left, only when editing is allowed, and not when the list
            // is shared with "AllCustomerUsers".
            if (this.WishListSettings.AllowEditingOfWishLists == false || wishListItemViewModel.WishList.IsSharedList == false || wishListItemViewModel.WishList.ShareOption == "AllCustomerUsers")
            {
                return;
            }

            AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventLeaveList, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, wishListItemViewModel.WishList.Id.ToString());
            this.trackingService.TrackEvent(analyticsEvent);

            // The confirmation dialog is started on the main thread.
            this.InvokeOnMainThread(
                () => this.DisplayLeaveListConfirmationAlert(wishListItemViewModel));
        }

        /// <summary>
        /// Action of the overflow menu item. It does nothing when multiple lists are not allowed,
        /// and the task of DoCreateWishList is not awaited.
        /// </summary>
        public void CreateWishList()
        {
            if (this.WishListSettings.AllowMultipleWishLists == false)
            {
                return;
            }

            this.DoCreateWishList();
        }

        public async Task DoCreateWishList()
        {
            AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewCreateList, this.ScreenName);
            this.trackingService.TrackEvent(analyticsEvent);

            // Opens the list information screen in create mode and waits for its result.
            var result = await this.navigationService.Navigate<WishListInformationViewModel, WishListInformationViewModelParameter, WishListInformationViewModelResult>(
                             new WishListInformationViewModelParameter { PresentationType = WishListInformationPresentationType.CreateNewList });

            // Reloads only when the result contains an updated list. Cancelling or closing without
            // a list leaves the collection as it is.
            if (result?.UpdatedWishList != null)
            {
                // On Android the reload starts after a 500 ms delay; other platforms reload at
                // once.
                if (this.deviceService.IsAndroid)
                {
                    await Task.Delay(500);
                }

                await this.ReloadWishLists();

                this.platformService.DisplayToast(LocalizationConstants.Keyword.ListCreated.Localized());
            }
        }

        /// <summary>
        /// The menu starts with Created selected. The sender is handed to DisplayToolMenu
        /// unchanged, and a screen view for the sort selection is tracked on every opening.
        /// </summary>
        private void ShowSortMenu(object sender)
        {
            if (this.sortToolMenu == null)
            {
                this.sortToolMenu = new SortToolMenu<WishListSortOrder>(WishListSortOrder.Created)
                {
                    Title = LocalizationConstants.Keyword.SortBy.Localized()
                };
                this.sortToolMenu.SortSelected += this.SortToolMenuSelected;
                this.sortToolMenu.OnDismissHandler += this.OnCancelSort;
            }

            AnalyticsEvent analyticsEvent =
                new AnalyticsEvent(AnalyticsConstants.EventViewScreen, AnalyticsConstants.ScreenNameSortSelection)
                    .WithProperty(AnalyticsConstants.EventPropertyReferenceType, this.ScreenName);

            this.trackingService.TrackEvent(analyticsEvent);

            this.platformService.DisplayToolMenu(this.sortToolMenu, sender);
        }

        private void OnCancelSort()
        {
            AnalyticsEvent analyticsEvent =
                new AnalyticsEvent(AnalyticsConstants.EventCancelSort, AnalyticsConstants.ScreenNameSortSelection)
                    .WithProperty(AnalyticsConstants.EventPropertyReferenceType, this.ScreenName);

            this.trackingService.TrackEvent(analyticsEvent);
        }

        /// <summary>
        /// A null selection is ignored. Otherwise it goes through the CurrentSortOrder setter, so
        /// choosing the current order causes no reload.
        /// </summary>
        private void SortToolMenuSelected(object sender, WishListSortOrder? e)
        {
            if (e != null)
            {
                this.CurrentSortOrder = (WishListSortOrder)e;
            }
        }

        /// <summary>
        /// Handler for text changes in the search bar; it forwards to SearchRequested without
        /// awaiting.
        /// </summary>
        private void OnSearchQueryChanged(object sender, string searchText)
        {
            this.SearchRequested(searchText);
        }

        private async Task SearchRequested(string searchText)
        {
            // The text is stored before reloading, so the first page and every later LoadMore use
            // the same filter.
            this.currentSearchText = searchText;
            await this.ReloadWishLists();
        }

        public override void ViewDisappeared()
        {
            // Detaches both handlers and drops the menu; ShowSortMenu builds a new one the next
            // time it is opened.
            if (this.sortToolMenu != null)
            {
                this.sortToolMenu.SortSelected -= this.SortToolMenuSelected;
                this.sortToolMenu.OnDismissHandler -= this.OnCancelSort;
                this.sortToolMenu = null;
            }

            base.ViewDisappeared();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The search handler is removed only when the view is finishing. Otherwise it stays
            // attached, and ViewCreated's unsubscribe and subscribe pair avoids duplicates.
            if (viewFinishing)
            {
                this.searchBarViewModel.OnSearchQueryChanged -= this.OnSearchQueryChanged;
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            // Replaces whatever items the base menu had with two entries: create a new list and
            // view on website.
            toolMenu.Items = new List<IToolMenuItem>
            {
                    new ToolMenuItem
                    {
                        Title = LocalizationConstants.Keyword.CreateNewList.Localized(),
                        Action = this.CreateWishList
                    },
                    new ToolMenuItem
                    {
                        Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                        Action = this.ViewOnWebsite
                    }
            };

            return toolMenu;
        }

        private void SelectWishList(WishListCollectionItemViewModel wishListItemViewModel)
        {
            // Opens the detail screen with the selected WishList as its navigation parameter.
            this.navigationService.Navigate<WishList>(typeof(WishListDetailViewModel), wishListItemViewModel.WishList);
        }

        public async Task AddWishListToCart(WishListCollectionItemViewModel wishListItemiewModel)
        {
            // Null items, lists with no lines and lists with a null line collection are ignored.
            if (wishListItemiewModel?.WishList?.WishListLineCollection == null || wishListItemiewModel.WishList.WishListLineCollection.Count <= 0)
            {
                return;
            }

            // When not every line can be added, the user is asked first. Choosing OK still adds
            // the list, but through DisplayProductOutOfStockAlert, which skips the add-to-cart
            // analytics event below.
            if (!wishListItemiewModel.WishList.CanAddAllToCart)
            {
                await this.DisplayProductOutOfStockAlert(wishListItemiewModel);

                return;
            }

            AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventAddListToCart, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, wishListItemiewModel.WishList.Id.ToString());
            this.trackingService.TrackEvent(analyticsEvent);

            await this.DoAddWishListToCart(wishListItemiewModel.WishList);
        }

        private async Task DoAddWishListToCart(WishList wishList)
        {
            // A null result is treated as failure: the default failure text is shown as a toast
            // and nothing else happens.
            var addToCartResult = await this.cartService.AddWishListToCart(wishList.Id);

            if (addToCartResult != null)
            {
                // Any non-null result marks the cart as non-empty, even before the message is
                // chosen.
                this.cartService.IsCartEmpty = false;
            }

            var toastMessage = string.Empty;

            if (addToCartResult == null)
            {
                toastMessage = SiteMessageConstants.DefaultValueAddToCartFail;
                this.platformService.DisplayToast(toastMessage);
                return;
            }

            // Success text comes from the site messages, with a built-in default as fallback.
            toastMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartAllProductsSuccess, SiteMessageConstants.DefaultValueAddToCartAllProductsFromList);

            // If the server adjusted any line quantity, an alert explains this first, and the
            // success toast appears only after the user presses OK.
            if (addToCartResult.CartLines.Any(o => o.IsQtyAdjusted))
            {
                string detailMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartQuantityAdjusted, SiteMessageConstants.DefaultValueAddToCartQuantityAdjusted);
                var userAlertResponse = await this.platformService.DisplayAlertAsync(string.Empty, detailMessage, LocalizationConstants.Keyword.OK.Localized());
                if (userAlertResponse == AlertAction.Ok)
                {
                    this.platformService.DisplayToast(toastMessage);
                }
            }
            else
            {
                this.platformService.DisplayToast(toastMessage);
            }
        }

        /// <summary>
        /// Asks the user before deleting. On success the collection reloads from page 1 and a toast
        /// confirms it; a false result from the service shows the data error popup.
        /// </summary>
        private async Task DisplayDeleteListConfirmationAlert(WishList wishList)
        {
            var userAlertResponse =
                await this.platformService.DisplayAlertAsync(
                    LocalizationConstants.Keyword.DeleteList.Localized(),
                    string.Format(LocalizationConstants.Keyword.DeleteSpecificList.Localized(),
                    wishList.Name),
                    LocalizationConstants.Keyword.OK.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());

            if (userAlertResponse != AlertAction.Ok)
            {
                return;
            }

            if (await this.wishListService.DeleteWishList(wishList.Id))
            {
                await this.ReloadWishLists();
                this.platformService.DisplayToast(LocalizationConstants.Keyword.ListDeleted.Localized());
            }
            else
            {
                this.DisplayDataErrorPopup();
            }
        }

        /// <summary>
        /// Asks the user before leaving. On success only this item is removed from ModelList, with
        /// no reload.
        /// </summary>
        private async Task DisplayLeaveListConfirmationAlert(WishListCollectionItemViewModel wishListViewModel)
        {
            var userAlertResponse =
                await this.platformService.DisplayAlertAsync(
                    LocalizationConstants.Keyword.LeaveList.Localized(),
                    string.Format(LocalizationConstants.Keyword.LeaveSpecificList.Localized(),
                    wishListViewModel.WishList.Name),
                    LocalizationConstants.Keyword.OK.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());

            if (userAlertResponse != AlertAction.Ok)
            {
                return;
            }

            if (await this.wishListService.LeaveWishList(wishListViewModel.WishList.Id))
            {
                this.ModelList.Remove(wishListViewModel);
            }
            else
            {
                // On failure the online status is refreshed again, to choose between the offline
                // popup and the data error popup.
                this.RefreshOnlineStatus();
                if (this.IsOffline)
                {
                    this.DisplayOfflinePopup();
                }
                else
                {
                    this.DisplayDataErrorPopup();
                }
            }
        }

        /// <summary>
        /// Warns that some products are out of stock. OK goes on to add the list anyway, and Cancel
        /// stops without adding.
        /// </summary>
        private async Task DisplayProductOutOfStockAlert(WishListCollectionItemViewModel wishListViewModel)
        {
            var userAlertResponse = await this.platformService.DisplayAlertAsync(
                LocalizationConstants.Keyword.ProductsOutOfStock.Localized(),
                LocalizationConstants.Keyword.ProductsOutOfStockMessage.Localized(),
                LocalizationConstants.Keyword.OK.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());

            if (userAlertResponse != AlertAction.Ok)
            {
                return;
            }

            await this.DoAddWishListToCart(wishListViewModel.WishList);
        }
    }
}
