/*
 * Drives the screen for one wish list. It loads the list's settings, site messages and the list
 * itself, then pages through the list's lines using the current sort and search text. Each line is
 * wrapped in a WishListLineViewModel, and real-time prices and inventory are fetched for it.
 * Prepare stores only the list id; Initialize builds the search bar, hooks keyboard events and
 * runs the first reload, and later appearances reload again. Sorting, searching and line edits all
 * reset to page 1, clear ModelList and call LoadWishListLines, which also offers to delete
 * discontinued out-of-stock lines. Menu actions rename, copy, delete or leave the list, add lines
 * or the whole list to the cart, and set a navigation-state flag so other list screens reload.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Attributes;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// Paging view model whose navigation parameter is a WishList and whose items are
    /// WishListLineViewModel instances. CurrentPage, ModelList, the loading flags and the overflow
    /// menu come from the paging base; this class fills them.
    /// </summary>
    public class WishListDetailViewModel : PagingViewModelBase<WishList, WishListLineViewModel>
    {
        private readonly IWishListService wishListService;
        private readonly IWishListLineService wishListLineService;
        private readonly INavigationState navigationState;
        private readonly ICartService cartService;
        private readonly IProductService productService;
        private readonly IKeyboardService keyboardService;

        /// <summary>
        /// Id of the list to show. Prepare sets it and LoadWishList fetches by it;
        /// UpdateWishListLine falls back to it when WishList is not loaded.
        /// </summary>
        private Guid wishListId;
        /// <summary>
        /// Loaded on every ReloadData. While it is null, the overflow menu offers only View on
        /// website, and the multiple-lists rule does not block copying.
        /// </summary>
        private WishListSettings wishListSettings;
        /// <summary>
        /// Created on the first ShowSortMenu and dropped in ViewDisappeared after its handlers are
        /// removed, so each visit builds a fresh menu.
        /// </summary>
        private SortToolMenu<WishListLineSortOrder> sortToolMenu;
        /// <summary>
        /// Set and cleared only by the keyboard show and hide handlers subscribed in Initialize.
        /// </summary>
        private bool isKeyboardShown;
        /// <summary>
        /// True from Initialize until the next ViewAppearing, so the first appearance does not
        /// start a second reload.
        /// </summary>
        private bool didInitialize;
        /// <summary>
        /// Read once in Initialize. Without checkout, the add-list-to-cart action is never enabled.
        /// </summary>
        private bool hasCheckout;
        /// <summary>
        /// Loaded by LoadSiteMessages. The discontinued and restricted messages are format strings
        /// that SelectWishListLine fills with the line's short description; the third is the
        /// empty-list text.
        /// </summary>
        private string siteMessageDiscontinuedProducts;
        private string siteMessageRestrictedProducts;
        private string siteMessageNoProductsList;
        /// <summary>
        /// Last search text, kept across pages, sort changes and reloads so every load filters the
        /// same way. It is null until the first search.
        /// </summary>
        private string currentSearchText;

        private string noProductsInfoText;
        private bool isWishListEmpty;
        private string totalItemsCountDisplay;
        private string addListToCartText;
        private bool isLoadingPrice;
        private WishListLineSortOrder currentSortOrder;
        private WishList wishList;
        private MvxAsyncCommand<WishListLineViewModel> addWishListLineToCartCommand;
        private MvxAsyncCommand addWishListToCartCommand;
        private MvxAsyncCommand updateWishListCommand;
        private MvxAsyncCommand<WishListLineViewModel> deleteWishListLineCommand;
        private MvxAsyncCommand<WishListLineViewModel> selectWishListLineCommand;
        private bool canAddWishListToCart;
        private MvxCommand<object> sortCommand;
        private SearchBarViewModel searchBarViewModel;
        private MvxAsyncCommand<string> searchCommand;

        /// <summary>
        /// Built from wishListId, so the path only names a real list once Prepare has stored an id.
        /// </summary>
        protected override string WebsitePath => $"redirectto/MyListDetailPage?id={wishListId}";
        protected override string ScreenName => AnalyticsConstants.ScreenNameListDetail;
        public string NoProductsInfoText
        {
            get => noProductsInfoText;
            set
            {
                noProductsInfoText = value;
                RaisePropertyChanged(() => NoProductsInfoText);
            }
        }

        public bool IsWishListEmpty
        {
            get => isWishListEmpty;
            set
            {
                isWishListEmpty = value;
                RaisePropertyChanged(() => IsWishListEmpty);
            }
        }

        public string TotalItemsCountDisplay
        {
            get => totalItemsCountDisplay;
            set
            {
                totalItemsCountDisplay = value;
                RaisePropertyChanged(() => TotalItemsCountDisplay);
            }
        }

        public string AddListToCartText
        {
            get => addListToCartText;
            set
            {
                addListToCartText = value;
                RaisePropertyChanged(() => AddListToCartText);
            }
        }

        public bool IsLoadingPrice
        {
            get => isLoadingPrice;
            set
            {
                isLoadingPrice = value;
                RaisePropertyChanged(() => IsLoadingPrice);
            }
        }

        public WishListLineSortOrder CurrentSortOrder
        {
            get => currentSortOrder;
            set
            {
                // Only a real change is tracked and reloads; choosing the already active order
                // again in the sort menu does nothing.
                if (currentSortOrder != value)
                {
                    // The event carries the list id, name, this screen name and the new order's
                    // sort value, and is sent before the reload starts.
                    trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSort, AnalyticsConstants.ScreenNameSortSelection)
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceId, WishList?.Id.ToString())
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceName, WishList?.Name)
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName)
                        .WithProperty(AnalyticsConstants.EventPropertySortOption, value.GetSortOrderValue()));
                    // Stored before RefreshWishListLine because LoadWishListLines reads
                    // CurrentSortOrder when it builds the query.
                    currentSortOrder = value;
                    RefreshWishListLine();
                }
            }
        }

        public WishList WishList
        {
            get => wishList;
            set
            {
                wishList = value;
                RaisePropertyChanged(() => WishList);
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings and the
        /// search bar always receive the same instance.
        /// </summary>
        public MvxAsyncCommand<WishListLineViewModel> AddWishListLineToCartCommand =>
            addWishListLineToCartCommand ?? (addWishListLineToCartCommand = new MvxAsyncCommand<WishListLineViewModel>(AddWishListLineToCart));


        public MvxAsyncCommand AddWishListToCartCommand =>
            addWishListToCartCommand ?? (addWishListToCartCommand = new MvxAsyncCommand(AddWishListToCart));


        public MvxAsyncCommand UpdateWishListCommand =>
            updateWishListCommand ?? (updateWishListCommand = new MvxAsyncCommand(UpdateWishList));


        public MvxAsyncCommand<WishListLineViewModel> DeleteWishListLineCommand =>
            deleteWishListLineCommand ?? (deleteWishListLineCommand = new MvxAsyncCommand<WishListLineViewModel>(DeleteWishListLine));


        public MvxAsyncCommand<WishListLineViewModel> SelectWishListLineCommand =>
            selectWishListLineCommand ?? (selectWishListLineCommand = new MvxAsyncCommand<WishListLineViewModel>(SelectWishListLine));


        public bool CanAddWishListToCart
        {
            get => canAddWishListToCart;
            set
            {
                canAddWishListToCart = value;
                RaisePropertyChanged(() => CanAddWishListToCart);
            }
        }

        /// <summary>
        /// Synchronous, because ShowSortMenu only opens the menu; the reload happens later, when a
        /// sort is picked.
        /// </summary>
        public MvxCommand<object> SortCommand => sortCommand ?? (sortCommand = new MvxCommand<object>(ShowSortMenu));

        public SearchBarViewModel SearchBarViewModel
        {
            get => searchBarViewModel;
            set
            {
                searchBarViewModel = value;
                RaisePropertyChanged(() => SearchBarViewModel);
            }
        }

        /// <summary>
        /// Bound to the search bar's submit. Typing reaches the same SearchRequested through
        /// OnSearchQueryChanged.
        /// </summary>
        public MvxAsyncCommand<string> SearchCommand => searchCommand ?? (searchCommand = new MvxAsyncCommand<string>(SearchRequested));

        /// <summary>
        /// Created once in the constructor by the paging base and bound to line appearance in the
        /// list.
        /// </summary>
        public MvxAsyncCommand<WishListLineViewModel> WishListLineAppearingCommand { get; private set; }

        /// <summary>
        /// Services shared with the paging base are passed to base; the six used only by this
        /// screen are kept in fields.
        /// </summary>
        public WishListDetailViewModel(IWebsiteService websiteService,
                                       IAppConfigurationService appConfigurationService,
                                       ITrackingService trackingService,
                                       IClientService clientService,
                                       IDeviceService deviceService,
                                       INetworkService networkService,
                                       IPlatformService platformService,
                                       IMvxNavigationService navigationService,
                                       IWishListService wishListService,
                                       IWishListLineService wishListLineService,
                                       ISettingsService settingsService,
                                       INavigationState navigationState,
                                       ICartLineService cartLineService,
                                       ILocalStorageService localStorageService,
                                       ICartService cartService,
                                       IProductService productService,
                                       IKeyboardService keyboardService)
            : base(websiteService,
                   appConfigurationService,
                   trackingService,
                   clientService,
                   deviceService,
                   networkService,
                   platformService,
                   navigationService,
                   cartLineService,
                   localStorageService,
                   settingsService)
        {
            this.wishListService = wishListService;
            this.wishListLineService = wishListLineService;
            this.navigationState = navigationState;
            this.productService = productService;
            this.cartService = cartService;
            this.keyboardService = keyboardService;

            WishListLineAppearingCommand = CreateModelAppearingCommand();
        }

        /// <summary>
        /// Keeps only the id; the full list is fetched later in LoadWishList, so the rest of the
        /// parameter object is not used. A null parameter leaves wishListId unchanged.
        /// </summary>
        public override void Prepare(WishList parameter)
        {
            if (parameter != null)
            {
                wishListId = parameter.Id;
            }
        }

        public override async Task Initialize()
        {
            // Set first so the next ViewAppearing skips its reload; the ReloadData at the end of
            // this method does the first load instead.
            didInitialize = true;

            await base.Initialize();

            // The search bar shares this screen's sort, overflow and search commands, so its
            // buttons run the same handlers as the screen.
            SearchBarViewModel = new SearchBarViewModel
            {
                SortCommand = SortCommand,
                OverflowCommand = OverflowMenuCommand,
                SearchHint = LocalizationExtensions.Localized(LocalizationConstants.Keyword.Search),
                SearchCommand = SearchCommand
            };

            // These three subscriptions are undone in ViewDestroy, but only when the view is
            // finishing.
            SearchBarViewModel.OnSearchQueryChanged += OnSearchQueryChanged;
            keyboardService.OnKeyboardHide += OnKeyboardHideEvent;
            keyboardService.OnKeyboardShow += OnKeyboardShowEvent;
            // Enables the overflow button whose menu GetOverflowToolMenu builds.
            HasOverflowMenu = true;
            // Stays disabled until LoadWishListLines sees at least one line that can be added.
            CanAddWishListToCart = false;

            // Must be known before the first lines load, since LoadWishListLines uses it for
            // CanAddWishListToCart.
            hasCheckout = await appConfigurationService.HasCheckout();

            await ReloadData();
        }

        /// <summary>
        /// Returning to the screen, for example from product detail or list information, reloads
        /// everything so edits made there show up. The first appearance after Initialize is skipped
        /// through didInitialize.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            if (didInitialize)
            {
                didInitialize = false;
                return;
            }

            // Started without awaiting because ViewAppearing is synchronous; ReloadData tracks its
            // own exceptions.
            ReloadData();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Paired with DetachEvents in ViewDisappeared, so keyboard events reach this screen
            // only while it is visible.
            keyboardService.AttachEvents();

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, wishListId.ToString()));
        }

        public override void ViewDisappeared()
        {
            // Removing the handlers and clearing the reference lets ShowSortMenu build a new menu,
            // with one set of handlers, on the next visit.
            if (sortToolMenu != null)
            {
                sortToolMenu.SortSelected -= SortToolMenuSelected;
                sortToolMenu.OnDismissHandler -= OnCancelSort;
                sortToolMenu = null;
            }

            base.ViewDisappeared();
            keyboardService.DetachEvents();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Subscriptions survive when the view is being recreated rather than finished.
            if (viewFinishing)
            {
                keyboardService.OnKeyboardHide -= OnKeyboardHideEvent;
                keyboardService.OnKeyboardShow -= OnKeyboardShowEvent;

                if (ModelList != null)
                {
                    // Each line model was subscribed in CreateWishListLineViewModels; only models
                    // still held in ModelList are unsubscribed here.
                    foreach (var model in ModelList)
                    {
                        model.WishListLineUpdateHandler -= WishListLineUpdateHandler;
                    }
                }


                if (SearchBarViewModel != null)
                        SearchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;
            }

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Fetches the list by wishListId, sets the title, runs the base list setup and loads the
        /// page of lines in CurrentPage.
        /// </summary>
        public async Task LoadWishList()
        {
            WishList = await wishListService.GetWishList(wishListId);

            // A missing list while offline shows the offline message and keeps the screen open;
            // online it counts as a data error and the screen closes.
            if (WishList == null)
            {
                if (IsOffline)
                {
                    ShowOfflineMessage = true;
                }
                else
                {
                    DisplayDataErrorPopup();
                    await navigationService.Close(this);
                }

                return;
            }

            Title = WishList?.Name;
            // The search bar may not exist yet when this runs, so its title is copied only if it
            // does.
            if (SearchBarViewModel != null)
                SearchBarViewModel.Title = Title;

            // Inherited list setup, run before lines are requested so LoadWishListLines fills a
            // freshly prepared ModelList.
            CreateModelList();

            await LoadWishListLines();
        }

        /// <summary>
        /// Async void override: it refreshes the texts this screen and the search bar hold, then
        /// reloads data, which fetches the site messages and lines again.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            if (SearchBarViewModel != null)
            {
                SearchBarViewModel.Title = Title;
                SearchBarViewModel.SearchHint = LocalizationConstants.Keyword.Search.Localized();
            }

            AddListToCartText = LocalizationConstants.Keyword.AddListToCart.Localized();

            await ReloadData();
        }

        /// <summary>
        /// The menu depends on the loaded settings and list. Information and Copy are always
        /// present once both exist; Rename appears only for own lists; Delete or Leave depend on
        /// editing being allowed; View on website is always last.
        /// </summary>
        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();

            // The base items are replaced, not extended, so this method decides the whole menu.
            toolMenu.Items = new List<IToolMenuItem>();

            // List actions need both settings and the list. Before they load, for example offline,
            // only View on website is offered.
            if (wishListSettings != null && WishList != null)
            {
                toolMenu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ListInformation.Localized(),
                    Action = ShowListInformation
                });

                // Shared lists cannot be renamed from this screen.
                if (!WishList.IsSharedList)
                {
                    toolMenu.Items.Add(new ToolMenuItem
                    {
                        Title = LocalizationConstants.Keyword.Rename.Localized(),
                        Action = RenameWishList
                    });
                }

                // With editing allowed, an own list can be deleted and a shared list can be left,
                // except one shared with all customer users, which offers neither. Example: a
                // shared list whose ShareOption is AllCustomerUsers shows Information, Copy and
                // View on website.
                if (wishListSettings.AllowEditingOfWishLists)
                {
                    if (WishList.IsSharedList)
                    {
                        if (WishList.ShareOption != "AllCustomerUsers")
                        {
                            toolMenu.Items.Add(new ToolMenuItem
                            {
                                Title = LocalizationConstants.Keyword.Leave.Localized(),
                                Action = LeaveWishList
                            });
                        }
                    }
                    else
                    {
                        toolMenu.Items.Add(new ToolMenuItem
                        {
                            Title = LocalizationConstants.Keyword.Delete.Localized(),
                            Action = DeleteWishList
                        });
                    }                    
                }

                toolMenu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.Copy.Localized(),
                    Action = CopyWishList
                });
            }

            toolMenu.Items.Add(new ToolMenuItem
            {
                Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                Action = ViewOnWebsite
            });

            return toolMenu;
        }

        /// <summary>
        /// Called by the paging base for further pages; it requests the page in CurrentPage without
        /// resetting CurrentPage or clearing ModelList.
        /// </summary>
        protected override async Task LoadMore()
        {
            await LoadWishListLines();
        }

        /// <summary>
        /// Order matters. Settings feed the overflow menu and the copy rule, and site messages feed
        /// the empty and selection texts. LoadWishList then fetches lines that rely on both. Any
        /// exception is tracked and swallowed, and IsLoading is always reset.
        /// </summary>
        private async Task ReloadData()
        {
            IsLoading = true;

            try
            {
                await LoadWishListSettings();
                await LoadSiteMessages();
                await LoadWishList();
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Each message has a default constant passed alongside its name. The three lookups run one
        /// after another.
        /// </summary>
        private async Task LoadSiteMessages()
        {
            siteMessageDiscontinuedProducts = await websiteService.GetSiteMessage(SiteMessageConstants.NameWishListItemsDiscontinuedAndRemoved,
                                                                                  SiteMessageConstants.DefaultValueWishListItemsDiscontinuedAndRemoved);
            siteMessageRestrictedProducts = await websiteService.GetSiteMessage(SiteMessageConstants.NameWishListItemsNotDisplayedDueRestrictions,
                                                                                SiteMessageConstants.DefaultValueWishListItemsNotDisplayedDueRestrictions);
            siteMessageNoProductsList = await websiteService.GetSiteMessage(SiteMessageConstants.NameWishListNoProducts,
                                                                            SiteMessageConstants.DefaultValueWishListNoProducts);
        }

        private async Task LoadWishListSettings()
        {
            wishListSettings = await settingsService.GetWishListSettingAsync();
        }

        /// <summary>
        /// Wraps each line in a view model bound to the current list and subscribes this screen to
        /// the model's update event. A null input gives an empty list, never null.
        /// </summary>
        private IList<WishListLineViewModel> CreateWishListLineViewModels(IList<WishListLine> wishListLines)
        {
            var wishListLineViewModels = wishListLines?.Select(o =>
            {
                var model = new WishListLineViewModel(websiteService,
                                                      appConfigurationService,
                                                      trackingService,
                                                      clientService,
                                                      deviceService,
                                                      networkService,
                                                      platformService,
                                                      navigationService,
                                                      cartLineService,
                                                      wishList,
                                                      o,
                                                      localStorageService,
                                                      settingsService);

                // Lets quantity edits inside a line reach UpdateWishListLine; undone in
                // ViewDestroy.
                model.WishListLineUpdateHandler += WishListLineUpdateHandler;

                return model;
            }).ToList();

            return wishListLineViewModels ?? new List<WishListLineViewModel>();
        }

        /// <summary>
        /// The configured real-time mode decides which lookups run. When no mode is configured,
        /// neither runs, and lines keep only what the list itself returned.
        /// </summary>
        private async Task ManageRealTimeLoading(List<WishListLineViewModel> wishListLineViewModels)
        {
            var realtimeSupport = await appConfigurationService.GetRealtimeSupportType();

            if (realtimeSupport.HasValue)
            {
                switch (realtimeSupport.Value)
                {
                    case RealTimeSupport.RealTimePricingOnly:
                        await LoadRealTimePrices(wishListLineViewModels);
                        break;
                    case RealTimeSupport.RealTimePricingAndInventory:
                    {
                        // Prices and inventory do not depend on each other in this mode, so both
                        // requests run at once and the method waits for both.
                        var loadPricesTask = LoadRealTimePrices(wishListLineViewModels);
                        var loadInventoryTask = LoadRealTimeInventory(wishListLineViewModels);

                        await Task.WhenAll(new List<Task> { loadPricesTask, loadInventoryTask });
                        break;
                    }
                    case RealTimeSupport.RealTimeInventory:
                        await LoadRealTimeInventory(wishListLineViewModels);
                        break;
                    case RealTimeSupport.RealTimePricingWithInventoryIncluded:
                    {
                        // Inventory spinners are switched on before the price call, so lines show
                        // inventory as loading the whole time; inventory is then fetched after
                        // prices finish, not alongside them.
                        wishListLineViewModels?.ForEach(o => { o.IsLoadingInventory = true; });

                        await LoadRealTimePrices(wishListLineViewModels);
                        await LoadRealTimeInventory(wishListLineViewModels);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Async void event handler. The sender is expected to be the changed WishListLine itself,
        /// not its view model; any other sender is ignored.
        /// </summary>
        private async void WishListLineUpdateHandler(object sender, EventArgs e)
        {
            var wishListLine = sender as WishListLine;
            if (wishListLine != null)
            {
                await UpdateWishListLine(wishListLine);
            }
        }

        /// <summary>
        /// A positive quantity saves the line, while zero or less deletes it. Example: a line
        /// edited to QtyOrdered 0 is deleted, other list screens are flagged, and lines reload from
        /// page 1. On failure an error popup shows and the current lines stay as they are.
        /// </summary>
        private async Task UpdateWishListLine(WishListLine wishListLine)
        {
            // Prefers the loaded list's id and falls back to the one stored by Prepare.
            var wishListId = this.WishList != null ? this.WishList.Id : this.wishListId;

            if (wishListLine.QtyOrdered > 0)
            {
                var updatedWishList = await wishListLineService.UpdateWishListLine(wishListId, wishListLine);
                if (updatedWishList == null)
                {
                    DisplayDataErrorPopup();
                    return;
                }
                else
                {
                    NotifyWishListsShouldReload();
                }
            }
            else
            {
                var deleted = await wishListLineService.DeleteWishListLine(wishListId, wishListLine.Id);
                if (deleted)
                {
                    NotifyWishListsShouldReload();
                }
                else
                {
                    DisplayDataErrorPopup();
                    return;
                }
            }

            // Reached only on success: lines reload from page 1 so the order and totals reflect
            // the change.
            CurrentPage = 1;
            ModelList?.Clear();
            await LoadWishListLines();
        }

        /// <summary>
        /// Starts the search without awaiting it, since this event handler returns void.
        /// </summary>
        private void OnSearchQueryChanged(object sender, string searchText)
        {
            SearchRequested(searchText);
        }

        private async Task SearchRequested(string searchText)
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSearchList, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, wishListId.ToString())
                .WithProperty(AnalyticsConstants.EventPropertySearchTerm, searchText));
            // Saved so later pages, sort changes and reloads keep the same filter.
            currentSearchText = searchText;
            // A new search starts from page 1 with an empty list, so results are not mixed with
            // the previous lines.
            CurrentPage = 1;

            ModelList?.Clear();

            await LoadWishListLines();
        }

        /// <summary>
        /// Builds the sort menu on first use with the default sort order as its initial value and
        /// reuses it until ViewDisappeared. The menu and sender are then passed to the platform
        /// service to display.
        /// </summary>
        private void ShowSortMenu(object sender)
        {
            if (sortToolMenu == null)
            {
                sortToolMenu = new SortToolMenu<WishListLineSortOrder>(default(WishListLineSortOrder))
                {
                    Title = LocalizationConstants.Keyword.SortBy.Localized()
                };

                // Subscribed only when the menu is created, so reopening it adds no duplicate
                // handlers.
                sortToolMenu.SortSelected += SortToolMenuSelected;
                sortToolMenu.OnDismissHandler += OnCancelSort;
            }

            platformService.DisplayToolMenu(sortToolMenu, sender);

            // Tracks that the sort selection was shown, with the list id, name and this screen as
            // reference.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, wishListId.ToString())
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, WishList?.Name)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName));
        }

        /// <summary>
        /// Dismissing the menu without a choice is only tracked; the sort and lines stay unchanged.
        /// </summary>
        private void OnCancelSort()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventCancelSort, AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, wishListId.ToString())
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, WishList?.Name)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName));
        }

        /// <summary>
        /// A null selection is ignored. Otherwise the CurrentSortOrder setter decides whether
        /// anything reloads.
        /// </summary>
        private void SortToolMenuSelected(object sender, WishListLineSortOrder? wishListLineSort)
        {
            if (wishListLineSort != null)
            {
                CurrentSortOrder = wishListLineSort.Value;
            }
        }

        private void OnKeyboardShowEvent(object sender, EventArgs e)
        {
            isKeyboardShown = true;
        }

        private void OnKeyboardHideEvent(object sender, EventArgs e)
        {
            isKeyboardShown = false;
        }

        /// <summary>
        /// Resets paging, clears the shown lines and starts LoadWishListLines without awaiting it,
        /// so callers continue before the lines arrive.
        /// </summary>
        private void RefreshWishListLine()
        {
            CurrentPage = 1;
            ModelList?.Clear();
            LoadWishListLines();
        }

        /// <summary>
        /// Fetches the page in CurrentPage with the current sort and search, then updates the empty
        /// state, totals and add-to-cart availability. New line models go to the paging base, and
        /// real-time loading is started for them. The finally block runs even on the early returns:
        /// it clears spinners, sets sort availability, tracks search results and checks all loaded
        /// lines for discontinued out-of-stock items.
        /// </summary>
        private async Task LoadWishListLines()
        {
            var searchResultsFound = 0;
            var searchResultsSuccessful = false;

            try
            {
                // The first page shows the full loader and resets the no-results flag; later pages
                // show only the bottom spinner.
                if (CurrentPage == 1)
                {
                    IsLoading = true;
                    NoSearchResultsFound = false;
                }
                else
                {
                    ShowBottomLoadingSpinner = true;
                }

                // Nothing can be requested before LoadWishList has a list.
                if (WishList == null)
                {
                    DisplayDataErrorPopup();
                    return;
                }

                // Page number, the base's page size, sort order and search text all go into one
                // request.
                var wishListCollection = await wishListLineService.GetWishListLines(WishList.Id, CurrentPage, DefaultPageSize, CurrentSortOrder, currentSearchText);

                if (wishListCollection == null || wishListCollection.WishListLines == null)
                {
                    DisplayDataErrorPopup();
                    return;
                }

                var wishListLines = wishListCollection.WishListLines;

                // Emptiness is judged from the returned page alone.
                IsWishListEmpty = wishListLines.Count == 0;

                // The tracked result count comes from the returned page's lines, not from the
                // pagination total.
                searchResultsFound = wishListCollection?.WishListLines.Count ?? 0;
                searchResultsSuccessful = wishListCollection?.WishListLines != null;

                if (IsWishListEmpty)
                {
                    // Without a search, the preloaded empty-list message is used; with a search,
                    // the same message is fetched again from the website service.
                    if (string.IsNullOrWhiteSpace(currentSearchText))
                    {
                        NoProductsInfoText = siteMessageNoProductsList;
                    }
                    else
                    {
                        NoProductsInfoText = await websiteService.GetSiteMessage(SiteMessageConstants.NameWishListNoProducts,
                                                                                 SiteMessageConstants.DefaultValueWishListNoProducts);
                    }

                    CanAddWishListToCart = false;
                    // With no lines, the total shows the plain list-total text without a count.
                    TotalItemsCountDisplay = LocalizationConstants.Keyword.ListTotal.Localized();
                }
                else
                {
                    // Needs checkout and at least one line on this page that can be added.
                    // Example: hasCheckout true with lines whose CanAddToCart are false and true
                    // gives true; hasCheckout false gives false whatever the lines are.
                    CanAddWishListToCart = hasCheckout && wishListLines.Any(o => o.CanAddToCart);

                    // The number is the pagination total across all pages, not this page's count;
                    // a missing Pagination makes the argument null, which string.Format renders as
                    // empty.
                    TotalItemsCountDisplay = string.Format(
                        LocalizationConstants.Keyword.ListTotalProducts.Localized(),
                        wishListCollection.Pagination?.TotalItemCount);

                    var wishListLineViewModels = CreateWishListLineViewModels(wishListLines);
                    UpdateModelList(wishListLineViewModels, wishListCollection.Pagination);

                    // Real-time loading receives its own copy of the list and is not awaited, so
                    // spinners clear and lines show while prices and inventory are still loading.
                    ManageRealTimeLoading(new List<WishListLineViewModel>(wishListLineViewModels));
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                // Runs after the early returns above too, so loaders are cleared on every path.
                ClearLoadingSpinners();

                if (SearchBarViewModel != null)
                    SearchBarViewModel.SortingEnabled = !NoSearchResultsFound;
                    
                // Tracked only once a search has been made; after that, even an empty search text
                // is tracked.
                if (currentSearchText != null)
                {
                    var searchEvent = new AnalyticsEvent(AnalyticsConstants.EventViewSearchResults, ScreenName)
                        .WithProperty(AnalyticsConstants.EventPropertySearchTerm, currentSearchText)
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceId, WishList?.Id.ToString())
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceName, WishList?.Name)
                        .WithProperty(AnalyticsConstants.EventPropertyResultsCount, searchResultsFound.ToString())
                        .WithProperty(AnalyticsConstants.EventPropertySuccessful, searchResultsSuccessful.ToString());

                    trackingService.TrackEvent(searchEvent);
                }

                if (ModelList != null)
                {
                    // All loaded lines are checked, not only the new page. Only discontinued lines
                    // that also track inventory are candidates.
                    MvvmCross.ViewModels.MvxObservableCollection<WishListLineViewModel> modelList = ModelList;

                    var listDiscontinuedViewModel = modelList
                        .Where(f => f.WishListLine.IsDiscontinued && f.WishListLine.TrackInventory).ToList();

                    // The count comes either from a real-time inventory request or from each
                    // line's Availability, as GetNumberOfDiscontinuedAndNoInventoryItem decides.
                    var numberOfDiscontinuedAndNoInventoryItem = await GetNumberOfDiscontinuedAndNoInventoryItem(listDiscontinuedViewModel);

                    if (numberOfDiscontinuedAndNoInventoryItem > 0)
                    {
                        // The prompt shows the count; Cancel leaves every line in place.
                        var alertAction = await platformService.DisplayAlertAsync(string.Empty,
                                                                                  string.Format(LocalizationConstants.Keyword.DeleteItemsIsDiscontinued.Localized(),
                                                                                                numberOfDiscontinuedAndNoInventoryItem),
                                                                                  LocalizationConstants.Keyword.OK.Localized(),
                                                                                  LocalizationConstants.Keyword.Cancel.Localized());

                        // The deletion is tracked once for the whole batch, not once per line.
                        if (alertAction == AlertAction.Ok)
                        {
                            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventDeleteProduct, ScreenName)
                                .WithProperty(AnalyticsConstants.EventPropertyListId, WishList.Id.ToString()));

                            // Starts true and is combined with each deletion result, so one failed
                            // delete makes it false and selects the error toast.
                            bool loopСompleted = true;
                            foreach (var listViewModel in listDiscontinuedViewModel)
                            {
                                // Only the lines the prompt counted, those out of stock, are
                                // deleted; discontinued lines still in stock stay.
                                if (listViewModel.Availability?.MessageType != InventoryAvailabilityMessageType.OutOfStock)
                                {
                                    continue;
                                }

                                loopСompleted &= await wishListLineService.DeleteWishListLine(WishList.Id, listViewModel.WishListLine.Id);
                            }

                            // Reloads from page 1 after deleting; that reload runs this same check
                            // on the lines that remain.
                            RefreshWishListLine();

                            if (loopСompleted)
                            {
                                platformService.DisplayToast(LocalizationConstants.Keyword.ProductDeleted.Localized(), 3);
                            }
                            else
                            {
                                platformService.DisplayToast(LocalizationConstants.Keyword.ErrorDeletingProduct.Localized(), 3);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Counts how many of the given discontinued lines are out of stock. When product settings
        /// enable real-time inventory, it asks the inventory service and counts products with any
        /// out-of-stock unit; a null response counts as 0. Otherwise it counts lines whose loaded
        /// Availability is out of stock. Example: three lines where one product reports OutOfStock
        /// for any unit gives 1.
        /// </summary>
        private async Task<int> GetNumberOfDiscontinuedAndNoInventoryItem(List<WishListLineViewModel> listDiscontinuedViewModel)
        {
            if (listDiscontinuedViewModel == null || listDiscontinuedViewModel.Count == 0)
            {
                return 0;
            }

            // Read from the inherited GetProductSettings; a null result takes the
            // Availability-based count below.
            var productSettings =  await GetProductSettings();

            if (productSettings != null && productSettings.RealTimeInventory)
            {
                var productIds = new List<Guid>();
                // Lines without a WishListLine contribute no product id.
                listDiscontinuedViewModel.ForEach(o => { if(o.WishListLine != null) productIds.Add(o.WishListLine.ProductId); });

                var parameters = new RealTimeInventoryParameters
                {
                    ProductIds = productIds
                };

                var result = await productService.GetProductRealTimeInventory(parameters);

                if (result == null || result.RealTimeInventoryResults == null)
                {
                    return 0;
                }

                // Counts product results, not lines: a result counts once if any of its units is
                // out of stock.
                return result.RealTimeInventoryResults.Where(p => p.InventoryAvailabilityDtos.Any(i => i.Availability?.MessageType == InventoryAvailabilityMessageType.OutOfStock)).Count();
            }

            return listDiscontinuedViewModel.Where(v => v.Availability.MessageType == InventoryAvailabilityMessageType.OutOfStock).Count();
        }

        /// <summary>
        /// Marks the screen and each line as loading prices, then sends one batch request with
        /// product, quantity and unit per line. Each line then gets the first result whose product
        /// id matches, or null when there is no match or no response.
        /// </summary>
        private async Task LoadRealTimePrices(List<WishListLineViewModel> wishListLineViewModels)
        {
            IsLoadingPrice = true;

            var parameters = new List<ProductPriceQueryParameter>();

            foreach (var vm in wishListLineViewModels)
            {
                vm.IsLoadingPrice = true;

                if (vm.WishListLine != null)
                {
                    parameters.Add(new ProductPriceQueryParameter
                    {
                        ProductId = vm.WishListLine.ProductId,
                        QtyOrdered = vm.WishListLine.QtyOrdered,
                        UnitOfMeasure = vm.WishListLine.UnitOfMeasure
                    });
                }
            }

            // With nothing to price, the service is not called.
            if (parameters.Count > 0)
            {
                var productPriceResult = await productService.GetProductRealTimePrices(parameters);

                foreach (var vm in wishListLineViewModels)
                {
                    // A missing response or result list clears each line's pricing and stops its
                    // spinner.
                    if (productPriceResult?.RealTimePricingResults == null)
                    {
                        vm.Pricing = null;
                        vm.IsLoadingPrice = false;
                        continue;
                    }

                    // Matched by product id only, so two lines with the same product receive the
                    // same result.
                    var realTimePricingResult = productPriceResult.RealTimePricingResults.FirstOrDefault(o => o.ProductId == vm.WishListLine?.ProductId);

                    vm.Pricing = realTimePricingResult;
                    vm.IsLoadingPrice = false;
                }
            }

            IsLoadingPrice = false;
        }

        /// <summary>
        /// Makes one batch inventory request for all lines. Each line's Availability is then set
        /// from the entry that matches both its product and its unit of measure. Example: a line in
        /// unit CS whose product reports only unit EA gets MessageType None.
        /// </summary>
        private async Task LoadRealTimeInventory(List<WishListLineViewModel> wishListLineViewModels)
        {
            var productIds = new List<Guid>();

            foreach (var vm in wishListLineViewModels)
            {
                vm.IsLoadingInventory = true;

                if(vm.WishListLine != null)
                    productIds.Add(vm.WishListLine.ProductId);
            }

            var parameters = new RealTimeInventoryParameters
            {
                ProductIds = productIds
            };

            // Called even when productIds is empty.
            var result = await productService.GetProductRealTimeInventory(parameters);

            foreach (var vm in wishListLineViewModels)
            {
                // A null response, a missing product or a missing unit all fall back to
                // MessageType None rather than leaving Availability unset, and each path stops the
                // line's inventory spinner.
                if (result?.RealTimeInventoryResults == null)
                {
                    vm.Availability = new AvailabilityDto
                    {
                        MessageType = InventoryAvailabilityMessageType.None
                    };
                    vm.IsLoadingInventory = false;
                    continue;
                }

                var productInventory = result.RealTimeInventoryResults.FirstOrDefault(o => o.ProductId == vm.WishListLine?.ProductId);

                if (productInventory == null)
                {
                    vm.Availability = new AvailabilityDto
                    {
                        MessageType = InventoryAvailabilityMessageType.None
                    };
                    vm.IsLoadingInventory = false;
                    continue;
                }

                // The unit must match the line's own unit of measure; the first match wins.
                var inventoryAvailability = productInventory.InventoryAvailabilityDtos?
                    .FirstOrDefault(ia => ia.UnitOfMeasure == vm.WishListLine?.UnitOfMeasure);

                if (inventoryAvailability != null)
                {
                    vm.Availability = inventoryAvailability.Availability;
                }
                else
                {
                    vm.Availability = new AvailabilityDto
                    {
                        MessageType = InventoryAvailabilityMessageType.None
                    };
                }

                vm.IsLoadingInventory = false;
            }
        }

        /// <summary>
        /// Null input and lines that cannot be added are ignored. Otherwise a cart line is added
        /// with the line's product, quantity, unit and notes and an empty section-option list. The
        /// success or failure site message is then shown as a toast.
        /// </summary>
        private async Task AddWishListLineToCart(WishListLineViewModel wishListLineViewModel)
        {
            if (wishListLineViewModel?.WishListLine != null && wishListLineViewModel.WishListLine.CanAddToCart)
            {
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventAddToCart, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyListId, this.WishList?.Id.ToString())
                    .WithProperty(AnalyticsConstants.EventPropertyProductNumber, wishListLineViewModel.ProductNumber));

                var cartLine = await cartLineService.AddCartLine(new AddCartLine
                {
                    ProductId = wishListLineViewModel.WishListLine.ProductId,
                    QtyOrdered = wishListLineViewModel.WishListLine.QtyOrdered,
                    UnitOfMeasure = wishListLineViewModel.WishListLine.UnitOfMeasure,
                    Notes = wishListLineViewModel.WishListLine.Notes,
                    SectionOptions = new List<SectionOptionDto>()
                });

                // The key and its default are both chosen from whether a cart line came back, so
                // the message and its fallback always agree.
                var toastKey = cartLine != null ? SiteMessageConstants.NameAddToCartSuccess : SiteMessageConstants.NameAddToCartFail;
                var toastDefaultValue = cartLine == null ? SiteMessageConstants.DefaultValueAddToCartFail : SiteMessageConstants.DefaultValueAddToCartSuccess;
                var toastMessage = await websiteService.GetSiteMessage(toastKey, toastDefaultValue);

                platformService.DisplayToast(toastMessage, 3);

                // Only a successful add marks the cart as no longer empty.
                if (cartLine != null)
                    cartService.IsCartEmpty = false;
            }
        }

        /// <summary>
        /// The add is tracked before any check. A list that cannot be added in full asks the user
        /// first, and only OK continues; a null WishList skips the question and DoAddWishListToCart
        /// then returns.
        /// </summary>
        private async Task AddWishListToCart()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventAddListToCart, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, WishList?.Id.ToString()));

            if (WishList != null && !WishList.CanAddAllToCart)
            {
                await DisplayProductOutOfStockAlert();
                return;
            }

            await DoAddWishListToCart();
        }

        /// <summary>
        /// Adds the whole list on the server. Failure shows the default failure text directly,
        /// without a site-message lookup. On success, if any returned cart line had its quantity
        /// adjusted, a notice comes first and the success toast follows only when that notice
        /// returns OK.
        /// </summary>
        private async Task DoAddWishListToCart()
        {
            if (WishList == null)
            {
                return;
            }

            // Cleared again at the end, after both branches.
            IsLoading = true;

            var addToCartResult = await cartService.AddWishListToCart(WishList.Id);
            if (addToCartResult != null)
            {
                cartService.IsCartEmpty = false;
            }

            var toastMessage = string.Empty;
            if (addToCartResult == null)
            {
                toastMessage = SiteMessageConstants.DefaultValueAddToCartFail;
                platformService.DisplayToast(toastMessage, 3);
            }
            else
            {
                toastMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartAllProductsSuccess,
                                                                   SiteMessageConstants.DefaultValueAddToCartAllProductsFromList);

                // Quantity adjustment is read from the cart lines returned by the add.
                if (addToCartResult.CartLines.Any(o => o.IsQtyAdjusted))
                {
                    var qtyAdjustedMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartQuantityAdjusted, SiteMessageConstants.DefaultValueAddToCartQuantityAdjusted);
                    var alertAction = await platformService.DisplayAlertAsync(string.Empty, qtyAdjustedMessage, LocalizationConstants.Keyword.OK.Localized(), null);

                    if (alertAction == AlertAction.Ok)
                    {
                        platformService.DisplayToast(toastMessage, 3);
                    }
                }
                else
                {
                    platformService.DisplayToast(toastMessage, 3);
                }
            }

            IsLoading = false;
        }

        /// <summary>
        /// Only own lists are saved; the service result is not checked.
        /// </summary>
        private async Task UpdateWishList()
        {
            if (WishList != null && !WishList.IsSharedList)
            {
                await wishListService.UpdateWishList(WishList);
            }
        }

        /// <summary>
        /// Deleting needs an own list or a shared list that allows editing by shared users;
        /// otherwise, or with no line, nothing happens.
        /// </summary>
        private async Task DeleteWishListLine(WishListLineViewModel wishListLineViewModel)
        {
            if (WishList != null)
            {
                if (WishList.AllowEditingBySharedWithUsers || WishList.IsSharedList == false)
                {
                    if (wishListLineViewModel?.WishListLine == null)
                    {
                        return;
                    }

                    await DoDeleteWishListLine(wishListLineViewModel.WishListLine);
                }
            }
        }

        /// <summary>
        /// Saves the line and reloads the page in CurrentPage without resetting it or clearing
        /// ModelList. On failure an error popup shows instead of the reload.
        /// </summary>
        private async Task UpdateUnitOfMeasure(WishListLine wishListLine)
        {
            if (WishList == null)
            {
                return;
            }

            var result = await wishListLineService.UpdateWishListLine(WishList.Id, wishListLine);

            if (result != null)
            {
                NotifyWishListsShouldReload();
            }
            else
            {
                DisplayDataErrorPopup();
                return;
            }

            await LoadWishListLines();
        }

        /// <summary>
        /// Wraps ListInformation for the menu's Action, which cannot await; the navigation runs
        /// without being awaited.
        /// </summary>
        private void ShowListInformation()
        {
            ListInformation();
        }

        /// <summary>
        /// Opens the information screen and waits for its result. A returned updated list replaces
        /// WishList and the title, and other screens are flagged to reload; a null result or no
        /// update changes nothing.
        /// </summary>
        private async Task ListInformation()
        {
            var result = await navigationService.Navigate<WishListInformationViewModel, WishListInformationViewModelParameter, WishListInformationViewModelResult>(
                new WishListInformationViewModelParameter
                {
                    WishList = wishList,
                    PresentationType = WishListInformationPresentationType.Information
                });

            if (result?.UpdatedWishList != null)
            {
                WishList = result.UpdatedWishList;
                Title = WishList.Name;
                NotifyWishListsShouldReload();
            }
        }

        /// <summary>
        /// Tracks the rename, then shows a text prompt prefilled with the current name;
        /// RenameWishListCallback handles Save.
        /// </summary>
        private void RenameWishList()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventRenameList, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, WishList?.Id.ToString()));

            platformService.DisplayTextFieldAlert(
                LocalizationConstants.Keyword.Rename.Localized(),
                LocalizationConstants.Keyword.EnterListName.Localized(),
                LocalizationConstants.Keyword.Save.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized(),
                RenameWishListCallback,
                string.Empty,
                this.WishList?.Name,
                false);
        }

        /// <summary>
        /// Blank names are ignored. The name is written onto WishList before the update call, which
        /// sends that object. On success the title follows and other list screens are flagged; on
        /// failure a toast reports it.
        /// </summary>
        private async Task RenameWishListCallback(string wishListName)
        {
            if (WishList == null || string.IsNullOrWhiteSpace(wishListName))
            {
                return;
            }

            WishList.Name = wishListName;

            var result = await wishListService.UpdateWishList(WishList);

            if (result == null)
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.RenameFailed.Localized(), 3);
                return;
            }

            NotifyWishListsShouldReload();

            Title = WishList.Name;

            platformService.DisplayToast(LocalizationConstants.Keyword.ListSaved.Localized(), 3);
        }

        /// <summary>
        /// Public entry that repeats the menu's rule, editing allowed and list not shared, before
        /// asking for confirmation.
        /// </summary>
        public void DeleteWishList()
        {
            if (wishListSettings != null && wishListSettings.AllowEditingOfWishLists && !WishList.IsSharedList)
            {
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventDeleteList, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyListId, WishList?.Id.ToString()));

                DisplayDeleteWishListConfirmationAlert();
            }
        }

        /// <summary>
        /// Refreshes connectivity first and shows the offline popup instead of the prompt when
        /// offline, then repeats the menu's rule for Leave before confirming.
        /// </summary>
        protected void LeaveWishList()
        {
            RefreshOnlineStatus();

            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            if (wishListSettings != null && wishListSettings.AllowEditingOfWishLists && WishList.IsSharedList && WishList.ShareOption != "AllCustomerUsers")
            {
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventLeaveList, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyListId, WishList?.Id.ToString()));

                DisplayLeaveListConfirmationAlert();
            }
        }

        /// <summary>
        /// Asks for a name with no prefill; DoCopyWishList creates the copy.
        /// </summary>
        private void CopyWishList()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventCopyList, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, WishList?.Id.ToString()));

            platformService.DisplayTextFieldAlert(
                LocalizationConstants.Keyword.CopyList.Localized(),
                LocalizationConstants.Keyword.EnterListName.Localized(),
                LocalizationConstants.Keyword.Save.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized(),
                DoCopyWishList,
                null,
                null,
                false);
        }

        /// <summary>
        /// Toasts success or failure and, on success, flags list screens to reload; this screen
        /// keeps showing the original list.
        /// </summary>
        private async Task DoCopyWishList(string listName)
        {
            var savedWishList = await CreateNewWishListAndCopyContent(listName);
            if (savedWishList != null)
            {
                NotifyWishListsShouldReload();
                platformService.DisplayToast(LocalizationConstants.Keyword.ListCopied.Localized(), 3);
            }
            else
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.CopyFailed.Localized(), 3);
            }
        }

        /// <summary>
        /// Returns null when settings forbid multiple lists or creation fails; missing settings do
        /// not block it. The new list receives the lines held in WishList.WishListLineCollection,
        /// not the paged ModelList. It is returned whether or not adding the lines succeeds.
        /// </summary>
        protected async Task<WishList> CreateNewWishListAndCopyContent(string listName)
        {
            if (wishListSettings != null && !wishListSettings.AllowMultipleWishLists)
            {
                return null;
            }

            var newWishList = await wishListService.CreateWishList(listName, "");
            if (newWishList == null)
            {
                return null;
            }
            
            if (WishList?.WishListLineCollection != null)
            {
                if (WishList?.WishListLineCollection?.Count > 0)
                {
                    var wishListLines = GenerateAddCartLinesFromWishList();

                    var wishListLineCollection = new WishListAddToCartCollection
                    {
                        WishListLines = wishListLines
                    };

                    // The result of adding the lines is not checked before the new list is
                    // returned.
                    await wishListService.AddWishListLinesToWishList(newWishList.Id, wishListLineCollection);

                    return newWishList;
                }
            }

            return newWishList;
        }

        /// <summary>
        /// Copies only product, quantity and unit; notes are not carried over. Returns null when
        /// WishList or its line collection is null.
        /// </summary>
        private List<AddCartLine> GenerateAddCartLinesFromWishList()
        {
            return WishList?.WishListLineCollection?.Select(o => new AddCartLine
            {
                ProductId = o.ProductId,
                QtyOrdered = o.QtyOrdered,
                UnitOfMeasure = o.UnitOfMeasure
            }).ToList();
        }

        /// <summary>
        /// Sets a navigation-state flag under WishListsShouldReloadKey; this class only writes it,
        /// for other screens to read.
        /// </summary>
        private void NotifyWishListsShouldReload()
        {
            navigationState.Set(CoreConstants.WishListsShouldReloadKey, true);
        }

        /// <summary>
        /// Discontinued or inactive lines get the discontinued message, and otherwise hidden lines
        /// get the restricted one. Either alert offers removal and never opens the product. All
        /// other lines open product detail with a Product carrying only the id.
        /// </summary>
        private async Task SelectWishListLine(WishListLineViewModel wishListLineViewModel)
        {
            if (wishListLineViewModel == null || wishListLineViewModel.WishListLine == null)
            {
                return;
            }

            string message = string.Empty;
            if (wishListLineViewModel.WishListLine.IsDiscontinued || !wishListLineViewModel.WishListLine.IsActive)
            {
                // The site message is a format string filled with the line's short description.
                message = string.Format(siteMessageDiscontinuedProducts, wishListLineViewModel.WishListLine.ShortDescription);
            }
            else if (!wishListLineViewModel.WishListLine.IsVisible)
            {
                message = string.Format(siteMessageRestrictedProducts, wishListLineViewModel.WishListLine.ShortDescription);
            }

            if (!string.IsNullOrEmpty(message))
            {
                // The removal question is appended to the chosen message; only OK deletes the
                // line.
                var alertAction = await platformService.DisplayAlertAsync(
                    string.Empty,
                    $"{message} {LocalizationConstants.Keyword.RemoveItemFromTheList.Localized()}",
                    LocalizationConstants.Keyword.OK.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());

                if (alertAction == AlertAction.Ok)
                {
                    await DoDeleteWishListLine(wishListLineViewModel.WishListLine);
                }

                return;
            }

            if (wishListLineViewModel?.WishListLine?.ProductId != null)
            {
                var product = new Product
                {
                    Id = wishListLineViewModel.WishListLine.ProductId
                };

                await navigationService.Navigate<ProductDetailViewModel, Product>(product);
            }
        }

        /// <summary>
        /// Tracks the deletion and deletes on the server. On success it reloads from page 1, flags
        /// other screens and shows a toast; on failure it only shows a toast.
        /// </summary>
        private async Task DoDeleteWishListLine(WishListLine wishListLine)
        {
            if (wishListLine == null)
            {
                return;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventDeleteProduct, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyListId, WishList.Id.ToString()));

            var deleted = await wishListLineService.DeleteWishListLine(WishList.Id, wishListLine.Id);
            if (deleted)
            {
                RefreshWishListLine();
                NotifyWishListsShouldReload();
                platformService.DisplayToast(LocalizationConstants.Keyword.ProductDeleted.Localized(), 3);
            }
            else
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.ErrorDeletingProduct.Localized(), 3);
            }
        }

        /// <summary>
        /// The confirmation names the list. After a successful delete, the screen closes before the
        /// toast shows; a failed delete keeps the screen and shows an error popup.
        /// </summary>
        private async Task DisplayDeleteWishListConfirmationAlert()
        {
            var alertAction = await platformService.DisplayAlertAsync(
                string.Empty,
                string.Format(LocalizationConstants.Keyword.DeleteSpecificList.Localized(), WishList.Name),
                LocalizationConstants.Keyword.OK.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());

            if (alertAction == AlertAction.Ok)
            {
                if (WishList != null)
                {
                    var deleted = await wishListService.DeleteWishList(WishList.Id);
                    if (!deleted)
                    {
                        DisplayDataErrorPopup();
                        return;
                    }

                    NotifyWishListsShouldReload();

                    await navigationService.Close(this);

                    platformService.DisplayToast(LocalizationConstants.Keyword.ListDeleted.Localized(), 3);
                }
            }
        }

        /// <summary>
        /// OK continues with DoAddWishListToCart despite the warning; Cancel adds nothing.
        /// </summary>
        private async Task DisplayProductOutOfStockAlert()
        {
            var alertAction = await platformService.DisplayAlertAsync(LocalizationConstants.Keyword.ProductsOutOfStock.Localized(),
                                                                      LocalizationConstants.Keyword.ProductsOutOfStockMessage.Localized(),
                                                                      LocalizationConstants.Keyword.OK.Localized(),
                                                                      LocalizationConstants.Keyword.Cancel.Localized());

            if (alertAction == AlertAction.Ok)
            {
                await DoAddWishListToCart();
            }
        }

        /// <summary>
        /// On success the screen closes. On failure connectivity is checked again to choose between
        /// the offline popup and the data error popup.
        /// </summary>
        private async Task DisplayLeaveListConfirmationAlert()
        {
            var alertAction = await platformService.DisplayAlertAsync(
                LocalizationConstants.Keyword.LeaveList.Localized(),
                string.Format(LocalizationConstants.Keyword.LeaveSpecificList.Localized(), WishList.Name),
                LocalizationConstants.Keyword.OK.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());

            if (alertAction == AlertAction.Ok)
            {
                if (WishList != null)
                {
                    var left = await wishListService.LeaveWishList(WishList.Id);
                    if (left)
                    {
                        NotifyWishListsShouldReload();
                        await navigationService.Close(this);
                    }
                    else
                    {
                        RefreshOnlineStatus();
                        if (IsOffline)
                        {
                            DisplayOfflinePopup();
                        }
                        else
                        {
                            DisplayDataErrorPopup();
                        }
                    }
                }
            }
        }
    }
}
