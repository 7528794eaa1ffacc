/*
 * Drives a paged, filterable and sortable product list screen that serves several list types:
 * category, search, brand, brand product line and brand category. Prepare stores the navigation
 * parameter and derives the analytics fields. Initialize builds the search bar and the warehouse
 * inventory view model, resets the filters, restores the list or grid preference and loads
 * settings, then loads the first page for every list type except search. LoadProducts builds a
 * query from the current page, sort, filters and list type, turns the returned products into item
 * view models, and then refreshes pricing and inventory according to the app's real-time support
 * mode. Filter choices come back from the filter screen through an AfterClose handler, and
 * HasNewFilters compares them with the snapshot taken by SaveCurrentParameters to decide whether
 * to reload and restart at page one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    /// <summary>
    /// Paging, spinners, the model list, CurrentPage and numberOfPages come from the paging base,
    /// which is typed by the navigation parameter and the item view model.
    /// </summary>
    public class ProductListViewModel : PagingViewModelBase<ProductListViewModelParameter, ProductListItemViewModel>
    {
        /// <summary>
        /// Set only by SetupAnalyticsFields; they stay null when the parameter is null, and the
        /// search list type leaves the reference id and name null.
        /// </summary>
        private string screenName;
        private string eventPropertyReferenceId;
        private string eventPropertyReferenceName;
        private string eventPropertyReferenceType;
        /// <summary>
        /// Stored by Prepare. When it is null, every list-type switch in this class falls through,
        /// so no automatic load, title, website path or fixed query filter is applied.
        /// </summary>
        private ProductListViewModelParameter parameter;

        protected override string ScreenName => screenName;
        /// <summary>
        /// Uses typeof(ProductListViewModel) rather than the runtime type, so subclasses share the
        /// same stored list or grid preference.
        /// </summary>
        protected override string ListPresentationModePreferenceKey => ListPresentationModePreferenceBaseKey + typeof(ProductListViewModel);

        public SortViewModel SortViewModel
        {
            get => sortViewModel;
            private set
            {
                sortViewModel = value;
                RaisePropertyChanged(() => SortViewModel);
            }
        }
        /// <summary>
        /// Created on first access and cached in its backing field, so bindings keep getting the
        /// same command instance.
        /// </summary>
        public MvxAsyncCommand<ProductListItemViewModel> SelectProductCommand => selectProductCommand = selectProductCommand ?? new MvxAsyncCommand<ProductListItemViewModel>(SelectProduct);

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
        /// Both commands are created lazily and cached, and they are handed to the search bar in
        /// SetupSearchBarViewModel.
        /// </summary>
        public MvxCommand SelectFilterCommand => selectFilterCommand = selectFilterCommand ?? new MvxCommand(SelectFilter);
        public MvxCommand<object> SortCommand => sortCommand = sortCommand ?? new MvxCommand<object>(ShowSortMenu);

        public string NoSearchResultsFoundText
        {
            get => noSearchResultsFoundText;
            set
            {
                noSearchResultsFoundText = value;
                RaisePropertyChanged(() => NoSearchResultsFoundText);
            }
        }

        /// <summary>
        /// Opens the filter screen with the query built from the current state, so it can offer
        /// facets for the same result set. The AfterClose handler is removed before it is added, so
        /// opening the filter screen several times still leaves exactly one subscription. The
        /// navigation call is not awaited, so the handler is attached as soon as navigation starts.
        /// </summary>
        private void SelectFilter()
        {
            navigationService.Navigate<ProductFilterViewModel, ProductFilterParameter>(new ProductFilterParameter
            {
                ProductsParameters = GetProductsParameters(),
                ListParameter = parameter
            });
            navigationService.AfterClose -= UpdateFiltersHandler;
            navigationService.AfterClose += UpdateFiltersHandler;
        }

        public bool IsSearch
        {
            get => isSearch;
            set
            {
                isSearch = value;
                RaisePropertyChanged(() => IsSearch);
            }
        }

        /// <summary>
        /// Virtual so subclasses can override it. LoadProducts sets it to false for a first-page
        /// load and back to true once a non-empty page has been added.
        /// </summary>
        public virtual bool AreProductsLoaded
        {
            get => areProductsLoaded;
            set
            {
                areProductsLoaded = value;
                RaisePropertyChanged(() => AreProductsLoaded);
            }
        }
        
        /// <summary>
        /// Counts only the filters the user can change in the current list type; filters fixed by
        /// the list type are left out. For example, with two attribute values, one brand and no
        /// category selected, a search list reports 3, while a brand list reports 2 because its
        /// brand is fixed. A category list never counts the category, and a null parameter or
        /// unknown type gives 0.
        /// </summary>
        public int SelectedFilterCount
        {
            get
            {
                if (parameter == null)
                    return 0;

                switch (parameter.ListType)
                {
                    case ProductListViewModelParameter.ProductListType.SearchProducts:
                        return SelectedAttributeValueIds.Count + SelectedBrandIds.Count + SelectedProductLineIds.Count + (SelectedCategoryId.HasValue ? 1 : 0);
                    case ProductListViewModelParameter.ProductListType.CategoryProducts:
                        return SelectedAttributeValueIds.Count + SelectedBrandIds.Count + SelectedProductLineIds.Count;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                        return SelectedAttributeValueIds.Count + SelectedProductLineIds.Count + (SelectedCategoryId.HasValue ? 1 : 0);
                    case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                        return SelectedAttributeValueIds.Count + SelectedProductLineIds.Count;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                        return SelectedAttributeValueIds.Count + (SelectedCategoryId.HasValue ? 1 : 0);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// The getter returns a new empty list whenever the field is null, so anything added to
        /// that returned list is lost. The setter writes the badge count to the search bar, which
        /// therefore has to exist before any of these filter setters run.
        /// </summary>
        public List<Guid?> SelectedAttributeValueIds
        {
            get => selectedAttributeValueIds ?? new List<Guid?>();
            set
            {
                selectedAttributeValueIds = value;
                UpdateFilterCount();
                RaisePropertyChanged(() => SelectedFilterCount);
            }
        }

        /// <summary>
        /// Behaves like SelectedAttributeValueIds. For brand-based list types,
        /// GetProductsParameters replaces this value with the fixed brand.
        /// </summary>
        public List<Guid?> SelectedBrandIds
        {
            get => selectedBrandIds ?? new List<Guid?>();
            set
            {
                selectedBrandIds = value;
                UpdateFilterCount();
                RaisePropertyChanged(() => SelectedFilterCount);
            }
        }

        /// <summary>
        /// Behaves like the other filter lists. For the brand product line list type,
        /// GetProductsParameters replaces it with the fixed product line.
        /// </summary>
        public List<Guid?> SelectedProductLineIds
        {
            get => selectedProductLineIds ?? new List<Guid?>();
            set
            {
                selectedProductLineIds = value;
                UpdateFilterCount();
                RaisePropertyChanged(() => SelectedFilterCount);
            }
        }
        
        /// <summary>
        /// Null means no category filter. A set value adds one to the badge only for the search,
        /// brand and brand product line list types.
        /// </summary>
        public Guid? SelectedCategoryId
        {
            get => selectedCategoryId;
            set
            {
                selectedCategoryId = value;
                UpdateFilterCount();
                RaisePropertyChanged(() => SelectedFilterCount);
            }
        }

        /// <summary>
        /// Built by the base class factory in the constructor. ClearDataCommand empties the list
        /// and resets the paging and filters through ClearProducts.
        /// </summary>
        public MvxAsyncCommand<ProductListItemViewModel> ProductAppearingCommand { get; private set; }
        public MvxCommand ClearDataCommand { get; private set; }

        /// <summary>
        /// Runs OnSearch with the query text typed into the search bar.
        /// </summary>
        public MvxAsyncCommand<string> SearchCommand => searchCommand ?? new MvxAsyncCommand<string>(OnSearch);

        /// <summary>
        /// Returns the web page path of the entity that defines the list type. A search list or a
        /// null parameter returns null, which leaves the base class without a page path.
        /// </summary>
        protected override string WebsitePath
        {
            get
            {
                string websitePath = null;

                switch (parameter?.ListType)
                {
                    case ProductListViewModelParameter.ProductListType.CategoryProducts:
                    {
                        websitePath = parameter.Category.Path;

                        break;
                    }
                    case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                    {
                        websitePath = parameter?.Brand?.DetailPagePath;

                        break;
                    }
                    case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                    {
                        websitePath = parameter?.BrandProductLine?.ProductListPagePath;

                        break;
                    }
                    case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                    {
                        websitePath = parameter?.BrandCategory?.ProductListPagePath;

                        break;
                    }
                }

                return websitePath;
            }
        }

        public bool ShouldPresentWarehouseInventory
        {
            get => shouldPresentWarehouseInventory;
            set
            {
                shouldPresentWarehouseInventory = value;
                RaisePropertyChanged(() => ShouldPresentWarehouseInventory);
            }
        }

        public List<ProductWarehouseInventoryCellViewModel> WarehouseInventories
        {
            get => warehouseInventories;
            set
            {
                warehouseInventories = value;
                RaisePropertyChanged(() => WarehouseInventories);
            }
        }

        /// <summary>
        /// Created in Initialize. Every item's present-warehouse-inventory command is routed to
        /// this shared instance by
        /// UpdateProductListItemViewModelsPricingAndInventoryAvailabilityIfNeeded.
        /// </summary>
        public ProductWarehouseInventoryViewModel ProductWarehouseInventoryViewModel
        {
            get { return this.productWarehouseInventoryViewModel; }
            set
            {
                this.productWarehouseInventoryViewModel = value;
                this.RaisePropertyChanged(() => this.ProductWarehouseInventoryViewModel);
            }
        }

        protected readonly IProductService productService;
        private readonly ISessionService sessionService;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Kept in a field because an MvvmCross messenger subscription lasts only as long as its
        /// token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken sessionFullfillmentMethodUpdatedNotificationToken;
        /// <summary>
        /// Both settings objects are loaded in Initialize. productSettings is read without a null
        /// check by the pricing and inventory update methods, so those methods must not run before
        /// it is loaded.
        /// </summary>
        private ProductSettings productSettings;
        private AccountSettings accountSettings;
        /// <summary>
        /// Set after each non-empty load: CurrentSearchQuery takes the corrected query when the
        /// server returned one, and OriginalSearchQuery keeps the user's text only in that case.
        /// </summary>
        protected virtual string CurrentSearchQuery { get; set; }
        protected virtual string OriginalSearchQuery { get; set; }
        protected virtual int TotalItemCount { get; set; }
        protected virtual IList<SuggestionDto> DidYouMeanSuggestions { get; set; }
        /// <summary>
        /// Also pushes the value to the search bar when the bar exists. A value set before the bar
        /// is created stays only in the field, and SetupSearchBarViewModel starts the bar disabled.
        /// </summary>
        protected virtual bool FilteringEnabled
        {
            get => filteringEnabled;
            set
            {
                filteringEnabled = value;
                if (this.SearchBarViewModel != null)
                {
                    this.SearchBarViewModel.FilteringEnabled = value;
                }
            }
        }
        protected virtual bool SortingEnabled
        {
            get => sortingEnabled;
            set
            {
                sortingEnabled = value;
                if (this.SearchBarViewModel != null)
                {
                    this.SearchBarViewModel.SortingEnabled = value;
                }
            }
        }
        private SortViewModel sortViewModel;
        private MvxAsyncCommand<ProductListItemViewModel> selectProductCommand;
        private SearchBarViewModel searchBarViewModel;
        private MvxCommand selectFilterCommand;
        private MvxCommand<object> sortCommand;
        private string noSearchResultsFoundText;
        private bool isSearch;
        private bool areProductsLoaded;
        /// <summary>
        /// Snapshot of the filters used by the last load, written by SaveCurrentParameters. It
        /// starts empty so that the empty lists set in Initialize do not count as a change.
        /// </summary>
        private List<Guid?> previouslySelectedAttributeValueIds = new List<Guid?>();
        private List<Guid?> previouslySelectedBrandsIds = new List<Guid?>();
        private List<Guid?> previouslySelectedProductLineIds = new List<Guid?>();
        private List<Guid?> selectedAttributeValueIds;
        private List<Guid?> selectedBrandIds;
        private List<Guid?> selectedProductLineIds;
        private Guid? selectedCategoryId;
        private Guid? previouslySelectedCategoryId;
        private MvxAsyncCommand<string> searchCommand;
        private bool shouldPresentWarehouseInventory;
        private List<ProductWarehouseInventoryCellViewModel> warehouseInventories;
        private ProductWarehouseInventoryViewModel productWarehouseInventoryViewModel;
        /// <summary>
        /// Set when the session fulfillment method changes. Only the NoRealTimePricingAndInventory
        /// branch reads and clears it, and there it triggers one inventory refresh.
        /// </summary>
        private bool needRefreshInventoryWhenAppear;
        private bool filteringEnabled;
        private bool sortingEnabled;

        /// <summary>
        /// Stores the services, subscribes to fulfillment-method messages, marks products as not
        /// loaded and creates the appearing and clear commands. No data is loaded until Initialize
        /// runs.
        /// </summary>
        public ProductListViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService, 
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IProductService productService,
            ISettingsService settingsService,
            ISessionService sessionService,
            ILocalStorageService localStorageService,
            IMvxMessenger messenger
            ) : base(
                    websiteService, 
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
            this.productService = productService;
            this.sessionService = sessionService;
            this.messenger = messenger;

            this.sessionFullfillmentMethodUpdatedNotificationToken =
            this.messenger.Subscribe<SessionFulfillmentMethodUpdatedMessage>(this.SessionFullfillmentMethodUpdatedHandler);

            AreProductsLoaded = false;

            ProductAppearingCommand = CreateModelAppearingCommand();
            ClearDataCommand = new MvxCommand(ClearProducts);
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the parameter and the analytics screen
        /// name are in place before Initialize uses ScreenName and the list type.
        /// </summary>
        public override void Prepare(ProductListViewModelParameter parameter)
        {
            this.parameter = parameter;

            SetupAnalyticsFields();
        }

        /// <summary>
        /// Order matters here: the search bar must exist before the filter setters below call
        /// UpdateFilterCount, and ParentScreenName reads the ScreenName that Prepare already
        /// derived.
        /// </summary>
        public override async Task Initialize()
        {
            SetupSearchBarViewModel();

            this.ProductWarehouseInventoryViewModel = Mvx.IoCProvider.IoCConstruct<ProductWarehouseInventoryViewModel>();
            ProductWarehouseInventoryViewModel.ParentScreenName = this.ScreenName;

            await base.Initialize();
            // Resets all three filter lists to empty, which also sets the search bar badge to 0.
            SelectedAttributeValueIds = new List<Guid?>();
            SelectedBrandIds = new List<Guid?>();
            SelectedProductLineIds = new List<Guid?>();
            HasOverflowMenu = true;

            // Restores the stored list or grid choice. A stored value equal to None falls back to
            // ListView.
            ListPresentationMode = (ListPresentationMode) localStorageService.LoadInt(ListPresentationModePreferenceKey);
            if (ListPresentationMode == ListPresentationMode.None)
                ListPresentationMode = ListPresentationMode.ListView;

            // Settings are awaited before the first load because the pricing, inventory and
            // IncludeAlternateInventory logic reads them.
            productSettings = await GetProductSettings();
            accountSettings = await settingsService.GetAccountSettingsAsync();

            // Search lists are not loaded here; they wait for a query from the search bar. On this
            // first call currentSearchText is still null, so no search-within text is sent.
            switch (parameter?.ListType)
            {
                case ProductListViewModelParameter.ProductListType.CategoryProducts:
                case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                    await LoadProducts(currentSearchText, false, sortViewModel?.CurrentlySelectedSortOption);
                    break;
            }
        }

        /// <summary>
        /// Detaches both handlers so the navigation service and the search bar stop calling into
        /// this instance after its view is destroyed.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            navigationService.AfterClose -= UpdateFiltersHandler;
            this.SearchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Tracks a screen view each time the screen appears. It then re-runs the pricing and
        /// inventory update for items already loaded, for example after a fulfillment-method change
        /// set needRefreshInventoryWhenAppear, unless a load is still in progress.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType);
            trackingService.TrackEvent(analyticsEvent);

            if (!IsLoading && ModelList != null)
                UpdateProductListItemViewModelsPricingAndInventoryAvailabilityIfNeeded(ModelList.ToList());
        }

        /// <summary>
        /// Starts a new search: ClearProducts empties the list, resets the page to 1 and clears
        /// every filter, so a new query drops earlier filter choices. The results event is sent
        /// afterwards, so it reports the count and success of this load.
        /// </summary>
        public async Task LoadProducts(string searchText)
        {
            ClearProducts();
            await LoadProducts(searchText, false, sortViewModel?.CurrentlySelectedSortOption);
            SendViewSearchResultsEvent(searchText);
        }

        private string currentSearchText;
        private int lastSearchFetchedProductsCount;
        private bool isLastSearchSuccessful;
        /// <summary>
        /// Main load path for the first page and for later pages. The page goes back to 1 when the
        /// text differs from the last saved text, when the sort option is a different object from
        /// the current one, or when the filters differ from the snapshot. For example, on page 3,
        /// choosing a new sort loads page 1 again.
        /// </summary>
        public async Task LoadProducts(string searchText, bool loadMoreProducts, SortOption sortOption = null)
        {
            // SkipLoad comes from the base class. When it is true nothing is loaded and no spinner
            // state is changed.
            if (SkipLoad)
                return;
            
            try
            {
                RefreshOnlineStatus();
                
                // This comparison must run before SaveCurrentParameters below, which overwrites
                // the text, sort and filter snapshot it compares against.
                if (searchText != currentSearchText || !ReferenceEquals(sortOption, sortViewModel?.CurrentlySelectedSortOption) || HasNewFilters())
                    CurrentPage = 1;

                // Stops a load-more request once the current page is past the known page count, so
                // scrolling past the last page does not call the server.
                if (loadMoreProducts && CurrentPage > numberOfPages)
                    return;

				// A first-page load shows nothing as loaded until results arrive, while a
				// load-more keeps the existing items marked as loaded.
				AreProductsLoaded = loadMoreProducts;

                // Saves before the query is built, because GetProductsParameters reads
                // currentSearchText and the selected sort option.
                SaveCurrentParameters(searchText, sortOption);

                var productsParameters = GetProductsParameters();
                // Page 1 shows the full loading state and hides the no-results message; later
                // pages only show the bottom spinner.
                if (CurrentPage == 1)
                {
                    IsLoading = true;
                    NoSearchResultsFound = false;
                }
                else
                    ShowBottomLoadingSpinner = true;

                var productResult = await productService.GetProducts(productsParameters);

                // Recorded for SendViewSearchResultsEvent: a null product list counts as 0
                // products and an unsuccessful search.
                lastSearchFetchedProductsCount = productResult?.Products?.Count ?? 0;
                isLastSearchSuccessful = productResult?.Products != null;
                        
                // The server's sort options and selected sort type refresh the sort menu on every
                // load, including empty ones.
                UpdateSortOptionViewModel(productResult?.Pagination?.SortOptions, productResult?.Pagination?.SortType);
                TotalItemCount = productResult?.Pagination?.TotalItemCount ?? 0;
                DidYouMeanSuggestions = productResult?.DidYouMeanSuggestions ?? new List<SuggestionDto>();

                // Four outcomes: products found are appended; an empty list resets the list only
                // on page 1; a null list while offline shows the offline message if nothing is
                // displayed, or otherwise a popup; a null list while online shows a data error.
                if (productResult?.Products != null)
                {
                    if (productResult.Products.Count > 0)
                    {
                        ShowOfflineMessage = false;

                        // Image paths are rewritten before the item view models are built, so each
                        // item receives full image URLs.
                        ConfigureProductImages(productResult);

                        var productItemViewModels = productResult.Products
                            .Select(a => new ProductListItemViewModel(a, appConfigurationService))
                            .ToList();
                        UpdateModelList(productItemViewModels, productResult.Pagination);
                        SortingEnabled = true;
                        FilteringEnabled = true;
                        // Only the newly fetched items get pricing and inventory updates; items
                        // from earlier pages keep their values.
                        UpdateProductListItemViewModelsPricingAndInventoryAvailabilityIfNeeded(productItemViewModels);
                        AreProductsLoaded = true;

                        // When the server corrected the query, the corrected text becomes the
                        // current query and the user's text is kept as the original; otherwise
                        // only the original is kept.
                        var originalQuery = productResult.OriginalQuery;
                        var correctedQuery = productResult.CorrectedQuery;
                        if (correctedQuery == null)
                        {
                            CurrentSearchQuery = originalQuery;
                            OriginalSearchQuery = null;
                        }
                        else
                        {
                            CurrentSearchQuery = correctedQuery;
                            OriginalSearchQuery = originalQuery;
                        }
                    }
                    else
                    {
                        ResetModelListIfNeeded();
                    }
                }
                else if (IsOffline)
                {
                    if (ModelList == null || ModelList.Count == 0)
                    {
                        ShowOfflineMessage = true;
                    }
                    else
                    {
                        ResetModelListIfNeeded();
                        DisplayOfflinePopup();
                    }
                }
                else
                {
                    ResetModelListIfNeeded();
                    DisplayDataErrorPopup();
                }
            }
            catch (Exception e)
            {
                // Any exception is treated as a failed search with no products, tracked and shown
                // as a data error. The finally block then clears the spinners in every case.
                isLastSearchSuccessful = false;
                lastSearchFetchedProductsCount = 0;
                trackingService.TrackException(e);
                DisplayDataErrorPopup();
            }
            finally
            {
                ClearLoadingSpinners();
            }
        }

        /// <summary>
        /// Only acts on page 1, so an empty or failed later page leaves the items already shown.
        /// Filtering is left as it is, so the user can still change filters after getting no
        /// results.
        /// </summary>
        private void ResetModelListIfNeeded()
        {
            if (CurrentPage == 1)
            {
                CreateModelList();
                SortingEnabled = false;
                NoSearchResultsFound = true;
                AreProductsLoaded = false;
            }
        }

        /// <summary>
        /// Tracks a view of the sort selection screen, then opens the menu. Nothing opens until the
        /// first load has created the sort view model.
        /// </summary>
        public void ShowSortMenu(object anchorView)
        {
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType);
            this.trackingService.TrackEvent(analyticsEvent);

            this.sortViewModel?.ShowSortMenu(anchorView);
        }

        /// <summary>
        /// Reuses the current text and sort, so the page is kept and the next page is loaded unless
        /// the filters have changed since the last load.
        /// </summary>
        protected override async Task LoadMore()
        {
            await LoadProducts(currentSearchText, true, sortViewModel?.CurrentlySelectedSortOption);
        }

        /// <summary>
        /// Refreshes the no-results text and the title for the list type. The category title falls
        /// back to the localized Products label; the other types can leave Title null.
        /// </summary>
        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.NoSearchResultsFoundText = LocalizationConstants.Keyword.SearchNoResults.Localized();

            if (parameter != null)
            {
                switch (parameter.ListType)
                {
                    case ProductListViewModelParameter.ProductListType.CategoryProducts:
                        Title = parameter.Category?.ShortDescription ?? LocalizationConstants.Keyword.Products.Localized();
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                        Title = parameter.Brand?.Name;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                        Title = parameter.BrandProductLine?.Name;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                        Title = parameter.BrandCategory?.CategoryShortDescription;
                        break;
                }

                // The search bar shows its own copy of the title, so it has to be updated here
                // whenever the title changes.
                if (this.SearchBarViewModel != null)
                {
                    this.SearchBarViewModel.Title = Title;
                }
            }
        }

        /// <summary>
        /// Filtering and sorting start disabled and are enabled by LoadProducts once a non-empty
        /// page arrives. Subclasses that override this must still create the bar, because the
        /// filter setters write to it.
        /// </summary>
        protected virtual void SetupSearchBarViewModel()
        {
            this.SearchBarViewModel = new SearchBarViewModel
            {
                FilterCommand = SelectFilterCommand,
                SortCommand = SortCommand,
                SearchCommand = SearchCommand,
                OverflowCommand = OverflowMenuCommand,
                FilteringEnabled = false,
                SortingEnabled = false
            };
            this.SearchBarViewModel.OnSearchQueryChanged += OnSearchQueryChanged;
        }

        protected virtual async Task NavigateToProductDetailViewModel(Product product)
        {
            await navigationService.Navigate<ProductDetailViewModel, Product>(product);
        }

        /// <summary>
        /// Writes to the backing field directly, so it would fail if called before
        /// SetupSearchBarViewModel.
        /// </summary>
        protected virtual void UpdateFilterCount()
        {
            searchBarViewModel.FiltersCount = SelectedFilterCount;
        }

        /// <summary>
        /// Builds the query from the user's filters and then lets the list type override the
        /// filters it fixes. For example, a brand list replaces BrandIds with the brand's id, and a
        /// category list replaces CategoryId. Search lists send the text as Query; all other types
        /// send it as SearchWithin.
        /// </summary>
        protected virtual ProductsQueryParameters GetProductsParameters()
        {
            var result = new ProductsQueryParameters
            {
                Page = CurrentPage,
                Sort = sortViewModel?.CurrentlySelectedSortOption?.SortType,
                AttributeValueIds = SelectedAttributeValueIds,
                BrandIds = SelectedBrandIds,
                ProductLineIds = SelectedProductLineIds,
                CategoryId = SelectedCategoryId,
                Expand = new List<string> {"pricing", "facets", "brand"},
                ApplyPersonalization = true
            };

            // Alternate inventory is excluded only when warehouse pickup is enabled and the
            // session uses PickUp. Pickup enabled with a Ship session gives true, and pickup
            // disabled always gives true.
            if (accountSettings != null && sessionService?.CurrentSession != null)
            {
                result.IncludeAlternateInventory = !accountSettings.EnableWarehousePickup || sessionService.CurrentSession.FulfillmentMethod != "PickUp";
            }

            if (parameter != null)
            {
                switch (parameter.ListType)
                {
                    case ProductListViewModelParameter.ProductListType.CategoryProducts:
                        result.CategoryId = parameter.Category?.Id;
                        result.SearchWithin = currentSearchText;
                        break;
                    case ProductListViewModelParameter.ProductListType.SearchProducts:
                        result.Query = currentSearchText;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                        result.BrandIds = new List<Guid?> {parameter.Brand?.Id};
                        result.SearchWithin = currentSearchText;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                        result.BrandIds = new List<Guid?> { parameter.Brand?.Id };
                        result.ProductLineIds = new List<Guid?> { parameter.BrandProductLine?.Id };
                        result.SearchWithin = currentSearchText;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                        result.BrandIds = new List<Guid?> { parameter.Brand?.Id };
                        result.CategoryId = parameter.BrandCategory?.CategoryId;
                        result.SearchWithin = currentSearchText;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the base menu items with list view, grid view and view on website. A check mark
        /// is appended to the presentation mode currently in use.
        /// </summary>
        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            toolMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ListView.Localized() + (ListPresentationMode == ListPresentationMode.ListView ? " ✓" : string.Empty),
                    Action = ShowListView
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.GridView.Localized() + (ListPresentationMode == ListPresentationMode.GridView ? " ✓" : string.Empty),
                    Action = ShowGridView
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = ViewOnWebsite
                }
            };

            return toolMenu;
        }

        /// <summary>
        /// Closes this screen without any other cleanup; the handlers are removed in ViewDestroy.
        /// </summary>
        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        /// <summary>
        /// Virtual so subclasses can change how a search is started. By default it runs a full new
        /// search through LoadProducts(string).
        /// </summary>
        protected virtual async Task OnSearch(string searchQuery)
        {
            await LoadProducts(searchQuery);
        }

        /// <summary>
        /// Reports the search term together with the count and success recorded by the last
        /// LoadProducts call, both converted to strings.
        /// </summary>
        private void SendViewSearchResultsEvent(string searchText)
        {
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewSearchResults, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertySearchTerm, searchText)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyResultsCount, lastSearchFetchedProductsCount.ToString())
                .WithProperty(AnalyticsConstants.EventPropertySuccessful, isLastSearchSuccessful.ToString());
            trackingService.TrackEvent(analyticsEvent);
        }

        /// <summary>
        /// Resets the list, the flags and the page and clears the filters. Clearing the filters
        /// updates the search bar badge through the filter setters.
        /// </summary>
        private void ClearProducts()
        {
            ModelList?.Clear();
            SortingEnabled = false;
            FilteringEnabled = false;
            DataLoaded = false;
            NoSearchResultsFound = false;
            AreProductsLoaded = false;
            CurrentPage = 1;
            ClearFilters();
        }

        /// <summary>
        /// A null selection is ignored; otherwise it opens the selected product's detail screen.
        /// </summary>
        private async Task SelectProduct(ProductListItemViewModel selectedViewModel)
        {
            if (selectedViewModel == null)
                return;
            
            await NavigateToProductDetailViewModel(selectedViewModel.Product);
        }

        /// <summary>
        /// Picks the analytics screen name and reference fields from the list type. The category
        /// name falls back to the localized Products label, as the title does.
        /// </summary>
        private void SetupAnalyticsFields()
        {
            if (parameter != null)
            {
                switch (parameter.ListType)
                {
                    case ProductListViewModelParameter.ProductListType.CategoryProducts:
                        screenName = AnalyticsConstants.ScreenNameProductList;
                        eventPropertyReferenceId = parameter.Category?.Id.ToString();
                        eventPropertyReferenceName = parameter.Category?.ShortDescription ?? LocalizationConstants.Keyword.Products.Localized();
                        eventPropertyReferenceType = AnalyticsConstants.ScreenNameCategory;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                        screenName = AnalyticsConstants.ScreenNameBrandProductList;
                        eventPropertyReferenceId = parameter.Brand?.Id.ToString();
                        eventPropertyReferenceName = parameter.Brand?.Name;
                        eventPropertyReferenceType = AnalyticsConstants.ScreenNameBrandProductList;
                        break;
                    case ProductListViewModelParameter.ProductListType.SearchProducts:
                        screenName = AnalyticsConstants.ScreenNameSearch;
                        eventPropertyReferenceType = AnalyticsConstants.ScreenNameSearch;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                        screenName = AnalyticsConstants.ScreenNameBrandProductLineProductList;
                        eventPropertyReferenceId = parameter.BrandProductLine?.Id.ToString();
                        eventPropertyReferenceName = parameter.BrandProductLine?.Name;
                        eventPropertyReferenceType = AnalyticsConstants.ScreenNameBrandProductLine;
                        break;
                    case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                        screenName = AnalyticsConstants.ScreenNameBrandCategoryProductList;
                        eventPropertyReferenceId = parameter.BrandCategory?.CategoryId.ToString();
                        eventPropertyReferenceName = parameter.BrandCategory?.CategoryName;
                        eventPropertyReferenceType = AnalyticsConstants.ScreenNameBrandCategory;
                        break;
                }
            }
        }

        /// <summary>
        /// Only sets a flag; the inventory is refreshed later, when pricing and inventory are next
        /// updated, for example when the screen appears again.
        /// </summary>
        private void SessionFullfillmentMethodUpdatedHandler(SessionFulfillmentMethodUpdatedMessage obj)
        {
            needRefreshInventoryWhenAppear = true;
        }
        /// <summary>
        /// First sets the pricing flag and the warehouse command on each item and recomputes its
        /// inventory message from the data returned with the list. It then fetches live data only
        /// when the app reports a real-time support mode. A null pricing setting counts as
        /// disabled.
        /// </summary>
        private async Task UpdateProductListItemViewModelsPricingAndInventoryAvailabilityIfNeeded(List<ProductListItemViewModel> productViewModels)
        {
            if (productViewModels != null)
            {
                var productPricingEnabled = (await appConfigurationService.ProductPricingEnabled()) ?? false;
                var productAvailabilityEnabled = this.productSettings.ShowInventoryAvailability;
                var inventoryPerWarehouseButton = Helpers.Utils.IsInventoryPerWarehouseButtonShownAsync(this.productSettings);
                RealTimeSupport? realTimeSupport = await appConfigurationService.GetRealtimeSupportType();

                foreach (var productListItemViewModel in productViewModels)
                {
                    productListItemViewModel.ProductPricingEnabled = productPricingEnabled;
                    productListItemViewModel.ParentPresentWarehouseInventoryCommand = new MvxAsyncCommand<WarehouseInventoryViewParameters>(ProductWarehouseInventoryViewModel.PresentWarehouseInventory);

                    UpdateInventoryMessaging(productListItemViewModel);
                }

                if (realTimeSupport != null)
                {
                    await UpdateProductListItemViewModelsPricingAndOrInventoryAvailability(productViewModels, realTimeSupport.Value, productPricingEnabled, productAvailabilityEnabled);
                }
            }
        }
        
        /// <summary>
        /// Chooses what to fetch live for each support mode. Pricing and inventory are each fetched
        /// only when their setting is enabled.
        /// </summary>
        private async Task UpdateProductListItemViewModelsPricingAndOrInventoryAvailability(
            List<ProductListItemViewModel> productViewModels,
            RealTimeSupport realTimeSupport,
            bool productPricingEnabled,
            bool productAvailabilityEnabled)
        {
            switch (realTimeSupport)
            {
                case RealTimeSupport.NoRealTimePricingAndInventory:
                    // In this mode inventory is fetched only once after a fulfillment-method
                    // change. The flag is cleared before the await, so a second call while the
                    // fetch runs does not start another one.
                    if (needRefreshInventoryWhenAppear)
                    {
                        needRefreshInventoryWhenAppear = false;
                        
                        if (productAvailabilityEnabled)
                        {
                            await LoadRealTimeInventoryForProductViewModels(productViewModels);
                        }
                    }
                    break;
                case RealTimeSupport.RealTimePricingOnly:
                    if (productPricingEnabled)
                    {
                        await LoadRealTimePricingForProductViewModels(productViewModels);
                    }
                    break;
                case RealTimeSupport.RealTimePricingAndInventory:
                {
                    // In this mode the pricing and inventory requests run concurrently, and the
                    // method waits for both.
                    var tasks = new List<Task>();
                    if (productPricingEnabled)
                    {
                        tasks.Add(LoadRealTimePricingForProductViewModels(productViewModels));
                    }

                    if (productAvailabilityEnabled)
                    {
                        tasks.Add(LoadRealTimeInventoryForProductViewModels(productViewModels));
                    }
                    
                    await Task.WhenAll(tasks);
                    break;
                }
                case RealTimeSupport.RealTimeInventory:
                {
                    if (productAvailabilityEnabled)
                    {
                        await LoadRealTimeInventoryForProductViewModels(productViewModels);
                    }
                    break;
                }
                case RealTimeSupport.RealTimePricingWithInventoryIncluded:
                    // Inventory is marked as loading while pricing is fetched first, then a
                    // separate inventory fetch runs and clears that state.
                    if (productPricingEnabled)
                    {
                        if (productAvailabilityEnabled)
                        {
                            UpdateIsLoadingInventoryForViewModels(true, productViewModels);
                        }
                        await LoadRealTimePricingForProductViewModels(productViewModels);
                    }
                    
                    if (productAvailabilityEnabled)
                    {
                        await LoadRealTimeInventoryForProductViewModels(productViewModels);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Requests prices at quantity 1 in each product's selected unit, leaving out
        /// quote-required products. Results are matched to items by product id, and items without a
        /// result keep their previous pricing. A null result clears pricing on every item, and the
        /// loading flag is cleared for all items at the end.
        /// </summary>
        private async Task LoadRealTimePricingForProductViewModels(List<ProductListItemViewModel>  productViewModels)
        {
            UpdateIsLoadingPriceForViewModels(true, productViewModels);

            var getProductPricesParameter = productViewModels
                    .Where(a => !a.Product.QuoteRequired)
                    .Select(
                        a => new ProductPriceQueryParameter
                        {
                            ProductId = a.Product.Id,
                            QtyOrdered = 1,
                            UnitOfMeasure = a.Product.SelectedUnitOfMeasure,
                        }).ToList();

            var pricingResult = await productService.GetProductRealTimePrices(getProductPricesParameter);

            if (pricingResult?.RealTimePricingResults != null)
            {
                foreach (var productPricingResult in pricingResult.RealTimePricingResults)
                {
                    foreach (var productViewModel in productViewModels)
                    {
                        if (productPricingResult.ProductId.Equals(productViewModel.Product.Id))
                        {
                            productViewModel.Pricing = productPricingResult;
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (var productListItemViewModel in productViewModels)
                {
                    productListItemViewModel.Pricing = null;
                }
            }

            UpdateIsLoadingPriceForViewModels(false, productViewModels);
        }

        /// <summary>
        /// Requests inventory for every item on the page, matches the results by product id, and
        /// sets the quantity on hand and the availability for the base unit and for each unit of
        /// measure. A unit with no entry becomes Unavailable. If the same unit appears more than
        /// once, SingleOrDefault throws.
        /// </summary>
        private async Task LoadRealTimeInventoryForProductViewModels(List<ProductListItemViewModel> productViewModels)
        {
            UpdateIsLoadingInventoryForViewModels(true, productViewModels);

            var productIds = productViewModels.Select(o => o.Product.Id).ToList();

            var productInventoryPerProductQueryParameters = new RealTimeInventoryParameters
            {
                ProductIds = productIds
            };

            var productInventoryPerProductResponse = await productService.GetProductRealTimeInventory(productInventoryPerProductQueryParameters);
            
            if (productInventoryPerProductResponse?.RealTimeInventoryResults != null)
            {
                foreach (var realTimeInventory in productInventoryPerProductResponse.RealTimeInventoryResults)
                {
                    foreach (var productListItemViewModel in productViewModels)
                    {
                        if (realTimeInventory.ProductId.Equals(productListItemViewModel.Product.Id))
                        {
                            var product = productListItemViewModel.Product;

                            product.QtyOnHand = realTimeInventory.QtyOnHand;
                            var uomAvailability = realTimeInventory.InventoryAvailabilityDtos.SingleOrDefault(ia => ia.UnitOfMeasure == product.UnitOfMeasure);

                            if (uomAvailability != null)
                            {
                                product.Availability = uomAvailability.Availability;
                            }
                            else
                            {
                                product.Availability = new AvailabilityDto { MessageType = AvailabilityMessageType.Unavailable };
                            }

                            product.ProductUnitOfMeasures.ForEach(u =>
                            {
                                var productUomAvailability = realTimeInventory.InventoryAvailabilityDtos.SingleOrDefault(i => i.UnitOfMeasure == u.UnitOfMeasure);

                                if (productUomAvailability != null)
                                {
                                    u.Availability = productUomAvailability.Availability;
                                }
                                else
                                {
                                    u.Availability = new AvailabilityDto { MessageType = AvailabilityMessageType.Unavailable };
                                }
                            });

                            // If it's a parent style product - load the availability for the selected UOM
                            if (product.IsStyleProductParent && product.ProductUnitOfMeasures != null && product.SelectedUnitOfMeasure != null)
                            {
                                var selectedUom = product.ProductUnitOfMeasures.SingleOrDefault(uom => uom.UnitOfMeasure == product.SelectedUnitOfMeasure);

                                if (selectedUom?.Availability != null)
                                {
                                    product.Availability = selectedUom.Availability;
                                }
                            }

                            // Assigning the product back to the item and recomputing the message
                            // updates the inventory display for that item.
                            productListItemViewModel.Product = product;
                            UpdateInventoryMessaging(productListItemViewModel);
                            break;
                        }
                    }
                }
            }
            else
            {
                // A null response marks every item as unavailable with a localized message, but
                // the inventory display flags are not recomputed in this branch.
                foreach (var productListItemViewModel in productViewModels)
                {
                    var product = productListItemViewModel.Product;
                    product.Availability = new AvailabilityDto { MessageType = AvailabilityMessageType.Unavailable, Message = LocalizationConstants.Keyword.UnableToRetrieveInventory.Localized() };
                    productListItemViewModel.Product = product;
                }
            }

            UpdateIsLoadingInventoryForViewModels(false, productViewModels);
        }

        /// <summary>
        /// Shows availability only for products that are not configurable or that have a fixed
        /// configuration, are not style parents, and whose availability is known, does not need a
        /// real-time fetch and is not Unavailable. The warehouse button also requires inventory
        /// tracking and the warehouse-button setting; in every other case both flags stay false.
        /// </summary>
        private void UpdateInventoryMessaging(ProductListItemViewModel productListItemViewModel)
        {
            var productAvailabilityEnabled = this.productSettings.ShowInventoryAvailability;
            var inventoryPerWarehouseButton = Helpers.Utils.IsInventoryPerWarehouseButtonShownAsync(this.productSettings);

            var showInventoryAvailability = false;
            var showWarehouseInventoryButton = false;
            var product = productListItemViewModel.Product;

            if (!product.IsConfigured || product.IsFixedConfiguration)
            {
                if (!product.IsStyleProductParent && product.Availability != null && !product.Availability.RequiresRealTimeInventory && product.Availability.MessageType != AvailabilityMessageType.Unavailable)
                {
                    showInventoryAvailability = productAvailabilityEnabled;
                    showWarehouseInventoryButton = product.TrackInventory && inventoryPerWarehouseButton;
                }
            }

            productListItemViewModel.ShowInventoryAvailability = showInventoryAvailability;
            productListItemViewModel.ShouldShowWarehouseInventoryButton = showWarehouseInventoryButton;
        }

        /// <summary>
        /// Both helpers set a loading flag on every item in the given list, so only that page's
        /// items show spinners.
        /// </summary>
        private void UpdateIsLoadingInventoryForViewModels(bool isLoading, List<ProductListItemViewModel> productViewModels)
        {
            foreach (var productListItemViewModel in productViewModels)
            {
                productListItemViewModel.IsLoadingInventory = isLoading;
            }
        }
        private void UpdateIsLoadingPriceForViewModels(bool isLoading, List<ProductListItemViewModel> productViewModels)
        {
            foreach (var productListItemViewModel in productViewModels)
            {
                productListItemViewModel.IsLoadingPrice = isLoading;
            }
        }

        /// <summary>
        /// Copies the filter lists into new lists so that later changes to the selected filters
        /// cannot alter the snapshot HasNewFilters compares against.
        /// </summary>
        private void SaveCurrentParameters(string searchText, SortOption sortOption)
        {
            currentSearchText = searchText;

            if (sortViewModel != null)
            {
                sortViewModel.CurrentlySelectedSortOption = sortOption;
            }

            previouslySelectedAttributeValueIds = new List<Guid?>(SelectedAttributeValueIds);
            previouslySelectedBrandsIds = new List<Guid?>(SelectedBrandIds);
            previouslySelectedProductLineIds = new List<Guid?>(SelectedProductLineIds);
            previouslySelectedCategoryId = SelectedCategoryId;
        }

        /// <summary>
        /// Runs after any screen closes but acts only when the closed screen is the filter screen.
        /// It copies the chosen filters, unsubscribes, and reloads only if the filters differ from
        /// the last load, which also restarts paging at page 1.
        /// </summary>
        private async void UpdateFiltersHandler(object sender, IMvxNavigateEventArgs args)
        {
            if (args.ViewModel is ProductFilterViewModel viewModel)
            {
                SelectedAttributeValueIds = viewModel.SelectedAttributeValueIds;
                SelectedBrandIds = viewModel.SelectedBrandIds;
                SelectedProductLineIds = viewModel.SelectedProductLineIds;
                SelectedCategoryId = viewModel.SelectedCategoryId;
                navigationService.AfterClose -= UpdateFiltersHandler;
            
                if (HasNewFilters())
                    await LoadProducts(currentSearchText, false, sortViewModel?.CurrentlySelectedSortOption);
            }
        }

        /// <summary>
        /// The list comparisons depend on order, so [A, B] and [B, A] count as a change. For the
        /// category, null against a value counts as a change, and two values must be equal to count
        /// as unchanged.
        /// </summary>
        private bool HasNewFilters()
        {
            var isAttributeValueIdChanged = !previouslySelectedAttributeValueIds.SequenceEqual(SelectedAttributeValueIds);
            var isBrandIdsChanged = !previouslySelectedBrandsIds.SequenceEqual(SelectedBrandIds);
            var isProductLineIdsChanged = !previouslySelectedProductLineIds.SequenceEqual(SelectedProductLineIds);
            var isCategoryIdChanged = previouslySelectedCategoryId.HasValue != SelectedCategoryId.HasValue || (previouslySelectedCategoryId.HasValue && previouslySelectedCategoryId.Value != SelectedCategoryId.GetValueOrDefault());

            return (isAttributeValueIdChanged || isBrandIdsChanged || isProductLineIdsChanged || isCategoryIdChanged);
        }

        /// <summary>
        /// Rewrites both image paths in place on the returned products before they are wrapped in
        /// item view models.
        /// </summary>
        private void ConfigureProductImages(GetProductCollectionResult productResult)
        {
            foreach (var product in productResult.Products)
            {
                product.SmallImagePath = product.SmallImagePath.MakeImageUrl();
                product.LargeImagePath = product.LargeImagePath.MakeImageUrl();
            }
        }

        /// <summary>
        /// Each setter updates the search bar badge, so the badge reads 0 afterwards.
        /// </summary>
        private void ClearFilters()
        {
            SelectedAttributeValueIds = new List<Guid?>();
            SelectedBrandIds = new List<Guid?>();
            SelectedProductLineIds = new List<Guid?>();
            SelectedCategoryId = null;
        }

        /// <summary>
        /// Forwards the new query text from the search bar to OnSearch.
        /// </summary>
        private void OnSearchQueryChanged(object a, string searchQuery)
        {
            a = OnSearch(searchQuery);
        }

        /// <summary>
        /// A null option list leaves the sort menu unchanged. Otherwise the sort view model is
        /// created on first use, its options are refreshed, and the selection is set to the option
        /// whose SortType matches the server's sort type, or to null when there is no match.
        /// </summary>
        private void UpdateSortOptionViewModel(IList<SortOption> supportedByServerSortOptions, string selectedSortType)
        {
            if (supportedByServerSortOptions != null)
            {
                if (sortViewModel == null)
                {
                    SortViewModel = new SortViewModel(platformService)
                    {
                        AvailableSortOptions = supportedByServerSortOptions.ToList(),
                        SelectSortOptionCommand = new MvxCommand<SortOption>(SortProducts),
                        OnDismissSort = OnCancelSortProducts
                    };
                }

                sortViewModel.AvailableSortOptions = supportedByServerSortOptions.ToList();

                if (sortViewModel.AvailableSortOptions != null && selectedSortType != null)
                {
                    var selectedItem = sortViewModel.AvailableSortOptions.FirstOrDefault(о => о.SortType != null && о.SortType.Equals(selectedSortType));
                    sortViewModel.CurrentlySelectedSortOption = selectedItem;
                }
                else
                {
                    sortViewModel.CurrentlySelectedSortOption = null;
                }
            }
        }

        /// <summary>
        /// A new sort option object differs from the current one, so LoadProducts restarts at page
        /// 1. The sort event is tracked right after the load starts.
        /// </summary>
        private void SortProducts(SortOption sortOption)
        {
            LoadProducts(currentSearchText, false, sortOption);
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventSort, AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType)
                .WithProperty(AnalyticsConstants.EventPropertySortOption, sortOption?.DisplayName);
            trackingService.TrackEvent(analyticsEvent);
        }
        /// <summary>
        /// Tracks that the sort menu was dismissed without a choice; the list is not reloaded.
        /// </summary>
        private void OnCancelSortProducts()
        {
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventCancelSort, AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType);
            trackingService.TrackEvent(analyticsEvent);
        }
    }
}
