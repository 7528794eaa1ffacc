/*
 * Drives a product-search screen: typed text produces debounced, grouped autocomplete suggestions;
 * a submitted query or a scanned barcode runs a product search through the inherited product-list
 * logic; and search history and analytics are recorded along the way. Each change to the search
 * bar text cancels the previous autocomplete run through two cancellation token sources and starts
 * a new run, which waits, loads, builds the grouped list and, after a further wait, sends a
 * tracking event. List state such as counts, terms, suggestions and the filter and sort flags is
 * copied into ResultsViewModel by property overrides. Initialize creates ResultsViewModel before
 * calling base.Initialize, because most of those overrides write to it without a null check.
 * Prepare stores the initial query. SetupSearchBarViewModel subscribes to query changes, and
 * ViewDestroy removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
using Jalnotec.Commerce.Core.ViewModels.Brand;
using Jalnotec.Commerce.Core.ViewModels.Categories;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Jalnotec.Commerce.Core.ViewModels.Search
{
    public class SearchViewModel : ProductListViewModel
    {
        /// <summary>
        /// Debounce in milliseconds between a keystroke and the autocomplete request.
        /// </summary>
        private const int SearchDelay = 500;
        private const int MinimumNumberCharactersSearch = 1;
        /// <summary>
        /// Total delay in milliseconds before the autocomplete tracking event. The second wait is
        /// 2000 - 500 = 1500 ms and starts only after the results arrive, so the event fires at
        /// least 2 s after the last keystroke.
        /// </summary>
        private const int TrackAutocompleteEventDelay = 2000;
        /// <summary>
        /// Autocomplete events are tracked only for queries of at least this many characters: "dr"
        /// is not tracked and "dri" is.
        /// </summary>
        private const int MinimumNumberSearchCharactersForAutocompleteTracking = 3;

        protected override string ScreenName => AnalyticsConstants.ScreenNameSearch;

        /// <summary>
        /// Kinds of autocomplete item, mapped to lowercase strings in the selection tracking event.
        /// </summary>
        private enum AutocompleteItemType
        {
            Product,
            Brand,
            Category
        }

        /// <summary>
        /// Replaced on every keystroke. Cancelling it makes a pending run drop its results.
        /// OnSearch also cancels it.
        /// </summary>
        private CancellationTokenSource autocompleteLoadingCancellationTokenSource;
        /// <summary>
        /// Separate source for the delayed tracking event. It is cancelled only by a newer
        /// keystroke, so submitting a search after results have arrived does not stop that event.
        /// </summary>
        private CancellationTokenSource autocompleteAnalyticsCancelationTokenSource;

        /// <summary>
        /// Sent as the IncludeSuggestions query parameter. Callers set it to false for a single
        /// request and then reset it to true.
        /// </summary>
        private bool includeSuggestionsInQueryResult = true;

        private readonly IAutocompleteService autocompleteService;
        private readonly IBrandService brandService;
        private readonly ICategoryService categoryService;
        private readonly ISearchHistoryService searchHistoryService;
        private readonly IFlashlightService flashlightService;

        /// <summary>
        /// Localized prompt from the most recent ReloadLocalization. It is compared with
        /// SearchPromptText to tell whether the prompt still shows the default.
        /// </summary>
        private string defaultSearchPromptMessage;
        private string noResultsSearchMessage;
        private SearchResultsViewModel resultsViewModel;
        private string searchQueryHint;
        private string searchPromptText;

        /// <summary>
        /// Set by Prepare when scanning was requested, and after a scan that yields exactly one
        /// item. ViewAppeared consumes it to reopen the scanner.
        /// </summary>
        private bool shouldResumeScanningOnViewAppearing;
        /// <summary>
        /// True only until the first ViewAppearing, so the search field is auto-focused at most
        /// once.
        /// </summary>
        private bool shouldFocusSearchFieldOnViewAppearing = true;

        /// <summary>
        /// The bool payload tells the view whether to delay opening the scanner.
        /// </summary>
        private MvxInteraction<bool> showScannerInteraction = new MvxInteraction<bool>();
        private MvxInteraction hideScannerInteraction = new MvxInteraction();

        private MvxCommand cancelScanCommand;
        private MvxAsyncCommand<(string BarcodeData, string BarcodeFormat)> performScanCommand;
        private MvxCommand torchCommand;

        private ListViewGroupViewModel autocompleteResults;
        private bool shouldShowAutocompleteResults;
        private MvxAsyncCommand<object> selectAutocompleteItemCommand;
        private bool isAutocompleteLoading;
        private string initialSearchQuery;
        private ScanState scanState;
        private bool isTorchOn;

        public SearchViewModel(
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
            IAutocompleteService autocompleteService,
            IBrandService brandService,
            ICategoryService categoryService,
            ISearchHistoryService searchHistoryService,
            IMvxMessenger messenger,
            IFlashlightService flashlightService) :
            base(
                websiteService,
                appConfigurationService,
                trackingService,
                clientService,
                deviceService,
                networkService,
                platformService,
                navigationService,
                cartLineService,
                productService,
                settingsService,
                sessionService,
                localStorageService,
                messenger)
        {
            // Marks the inherited list logic as operating in search mode.
            IsSearch = true;

            this.autocompleteService = autocompleteService;
            this.brandService = brandService;
            this.categoryService = categoryService;
            this.searchHistoryService = searchHistoryService;
            this.flashlightService = flashlightService;
        }

        public SearchResultsViewModel ResultsViewModel
        {
            get => resultsViewModel;
            set
            {
                resultsViewModel = value;
                RaisePropertyChanged(() => ResultsViewModel);
            }
        }

        /// <summary>
        /// Each override below writes through to the base list state and then mirrors the value
        /// into the results header. Apart from SortingEnabled, these require ResultsViewModel to
        /// exist already.
        /// </summary>
        protected override string CurrentSearchQuery
        {
            get => base.CurrentSearchQuery;
            set
            {
                base.CurrentSearchQuery = value;
                ResultsViewModel.CurrentSearchTerm = value;
            }
        }

        protected override string OriginalSearchQuery
        {
            get => base.OriginalSearchQuery;
            set
            {
                base.OriginalSearchQuery = value;
                // A null original query, meaning no correction applied, is shown in the header as
                // an empty term.
                ResultsViewModel.OriginalSearchTerm = value ?? string.Empty;
            }
        }

        protected override IList<SuggestionDto> DidYouMeanSuggestions
        {
            get => base.DidYouMeanSuggestions;
            set
            {
                base.DidYouMeanSuggestions = value;
                // Takes the highest-scoring suggestion: with scores 0.4 and 0.9, the 0.9 entry is
                // shown. An empty list gives an empty term.
                var topSuggestion = value.OrderByDescending(s => s.Score).FirstOrDefault();
                ResultsViewModel.SuggestedSearchTerm = topSuggestion?.Suggestion ?? string.Empty;
            }
        }

        protected override int TotalItemCount
        {
            get => base.TotalItemCount;
            set
            {
                base.TotalItemCount = value;
                ResultsViewModel.ResultsCount = value;
            }
        }

        protected override bool FilteringEnabled
        {
            get => base.FilteringEnabled;
            set
            {
                base.FilteringEnabled = value;
                ResultsViewModel.FilteringEnabled = value;
            }
        }

        protected override bool SortingEnabled
        {
            get => base.SortingEnabled;
            set
            {
                base.SortingEnabled = value;
                // The only mirror with a null check, so a value set while ResultsViewModel is
                // absent still reaches the base.
                if (ResultsViewModel != null)
                {
                    ResultsViewModel.SortingEnabled = value;
                }
            }
        }

        public string SearchQueryHint
        {
            get => searchQueryHint;
            set
            {
                searchQueryHint = value;
                RaisePropertyChanged(() => SearchQueryHint);
            }
        }

        public string SearchPromptText
        {
            get => searchPromptText;
            set
            {
                searchPromptText = value;
                RaisePropertyChanged(() => SearchPromptText);
            }
        }

        public IMvxInteraction<bool> ShowScannerInteraction => showScannerInteraction;
        public IMvxInteraction HideScannerInteraction => hideScannerInteraction;

        /// <summary>
        /// Commands are created lazily on first access and cached in their backing fields.
        /// </summary>
        public MvxCommand CancelScanCommand => cancelScanCommand = cancelScanCommand
            ?? new MvxCommand(HideScanner);

        public MvxAsyncCommand<(string BarcodeData, string BarcodeFormat)> PerformScanCommand => performScanCommand = performScanCommand
            ?? new MvxAsyncCommand<(string BarcodeData, string BarcodeFormat)>(OnScan);

        public MvxCommand TorchCommand => torchCommand = torchCommand
            ?? new MvxCommand(ToggleTorch);

        public ListViewGroupViewModel AutocompleteResults
        {
            get => autocompleteResults;
            set
            {
                autocompleteResults = value;
                RaisePropertyChanged(() => AutocompleteResults);
            }
        }

        public bool ShouldShowAutocompleteResults
        {
            get => shouldShowAutocompleteResults;
            set
            {
                shouldShowAutocompleteResults = value;
                RaisePropertyChanged(() => ShouldShowAutocompleteResults);
            }
        }

        public MvxAsyncCommand<object> SelectAutocompleteItemCommand => selectAutocompleteItemCommand = selectAutocompleteItemCommand
            ?? new MvxAsyncCommand<object>(SelectAutocompleteItem);

        public bool IsAutocompleteLoading
        {
            get => isAutocompleteLoading;
            set
            {
                isAutocompleteLoading = value;
                RaisePropertyChanged(() => IsAutocompleteLoading);
            }
        }

        public string InitialSearchQuery
        {
            get => initialSearchQuery;
            set
            {
                initialSearchQuery = value;
                RaisePropertyChanged(() => InitialSearchQuery);
            }
        }

        /// <summary>
        /// Each change of the loaded state refreshes the prompt, choosing between the default
        /// prompt and the no-results message.
        /// </summary>
        public override bool AreProductsLoaded
        {
            get => base.AreProductsLoaded;
            set
            {
                base.AreProductsLoaded = value;
                UpdateSearchPromptText();
            }
        }

        public ScanState ScanState
        {
            get => scanState;
            set
            {
                scanState = value;
                RaisePropertyChanged(() => ScanState);
            }
        }

        public bool IsTorchOn
        {
            get => isTorchOn;
            set
            {
                isTorchOn = value;
                RaisePropertyChanged(() => IsTorchOn);
            }
        }

        public override void Prepare(ProductListViewModelParameter parameter)
        {
            base.Prepare(parameter);

            // When opened in scanning mode, the scanner takes precedence over keyboard focus on
            // first appearance.
            if (parameter != null && parameter.ShouldInitiateScanning)
            {
                shouldResumeScanningOnViewAppearing = true;
                shouldFocusSearchFieldOnViewAppearing = false;
            }

            // A null parameter leaves the initial query null, which later allows the search field
            // to be focused.
            InitialSearchQuery = parameter?.SearchQuery;
        }

        public override async Task Initialize()
        {
            // Created before base.Initialize so the mirroring property overrides have a target
            // when the base sets list state.
            ResultsViewModel = new SearchResultsViewModel
            {
                SearchOriginalSuggestionCommand = new MvxAsyncCommand(LoadOriginalQuery),
                SearchSuggestedTermCommand = new MvxAsyncCommand(LoadSuggestedQuery),
                FilterCommand = SelectFilterCommand,
                SortCommand = SortCommand
            };

            await base.Initialize();

            HasOverflowMenu = false;
            // Falls back to the built-in default text when the site defines no such message.
            noResultsSearchMessage = await websiteService.GetSiteMessage(
                SiteMessageConstants.NameMobileAppSearchNoResults,
                SiteMessageConstants.DefaultMobileAppSearchNoResults);

            // Runs only after the no-results message is loaded, so a search with no hits can show
            // it. An empty string is skipped here, just like null.
            if (!string.IsNullOrEmpty(initialSearchQuery))
            {
                await OnSearch(initialSearchQuery);
            }
        }

        public void GoBack()
        {
            navigationService.Close(this);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            if (shouldFocusSearchFieldOnViewAppearing)
            {
                // Only a null initial query focuses the field. An empty-string query neither
                // searches nor focuses.
                if (initialSearchQuery == null)
                {
                    SearchBarViewModel.FocusSearchField();
                }

                shouldFocusSearchFieldOnViewAppearing = false;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (shouldResumeScanningOnViewAppearing)
            {
                shouldResumeScanningOnViewAppearing = false;
                // Delays opening the scanner, since the view has only just appeared.
                ShowScanner(shouldDelay: true);
            }
        }

        public override void ViewDisappeared()
        {
            // Records in the shared navigation state, resolved from the IoC container, that search
            // results should reload. It does not call the base implementation.
            Mvx.IoCProvider.Resolve<INavigationState>().Set(CoreConstants.SearchShouldReloadKey, true);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Detaches the handler attached in SetupSearchBarViewModel.
            SearchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;
        }

        protected override void SetupSearchBarViewModel()
        {
            // Filtering and sorting start disabled in the bar. Scanning opens without a delay.
            SearchBarViewModel = new SearchBarViewModel
            {
                CancelCommand = CancelCommand,
                FilterCommand = SelectFilterCommand,
                SortCommand = SortCommand,
                SearchCommand = SearchCommand,
                OverflowCommand = OverflowMenuCommand,
                ScanCommand = new MvxCommand(() => ShowScanner()),
                FilteringEnabled = false,
                SortingEnabled = false
            };

            // Prefills the bar without emitting a change event, so the initial query does not
            // start an autocomplete run. The handler is attached only afterwards.
            SearchBarViewModel.UpdateSearchText(initialSearchQuery, shouldEmitEvent: false);
            SearchBarViewModel.OnSearchQueryChanged += OnSearchQueryChanged;
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            SearchQueryHint = LocalizationConstants.Keyword.Search.Localized();
            var currentSearchPromptText = LocalizationConstants.Keyword.SearchPrompt.Localized();

            // Swaps the prompt only while it still shows the previous language's default, so a
            // displayed no-results message is kept. On the first call both values are null and
            // match, so the prompt is initialised.
            if (SearchPromptText == defaultSearchPromptMessage)
            {
                SearchPromptText = currentSearchPromptText;
            }

            // Saved after the comparison so the next reload compares against this language's
            // default.
            defaultSearchPromptMessage = currentSearchPromptText;
        }

        protected override void UpdateFilterCount()
        {
            base.UpdateFilterCount();
            ResultsViewModel.FiltersCount = SelectedFilterCount;
        }

        protected override ProductsQueryParameters GetProductsParameters()
        {
            ProductsQueryParameters parameters = base.GetProductsParameters();
            // bool.ToString() yields "True" or "False".
            parameters.IncludeSuggestions = includeSuggestionsInQueryResult.ToString();
            return parameters;
        }

        protected override async Task LoadMore()
        {
            // Further pages request suggestions only when a corrected query is active, that is,
            // when OriginalSearchQuery is non-null. The flag is restored to true afterwards.
            includeSuggestionsInQueryResult = OriginalSearchQuery != null;
            await base.LoadMore();
            includeSuggestionsInQueryResult = true;
        }

        protected override async Task OnSearch(string searchQuery)
        {
            // Null becomes empty, and surrounding whitespace is removed before searching and
            // before the query is saved to history.
            searchQuery = string.IsNullOrEmpty(searchQuery)
                ? string.Empty
                : searchQuery.Trim();

            // Stops any pending autocomplete run and hides the overlay before the result list
            // loads.
            autocompleteLoadingCancellationTokenSource?.Cancel();
            IsAutocompleteLoading = false;
            ShouldShowAutocompleteResults = false;

            await base.OnSearch(searchQuery);
            // Saved only after the base search completes.
            await searchHistoryService.PersistSearchQuery(searchQuery);
        }

        protected override async Task NavigateToProductDetailViewModel(Product product)
        {
            await navigationService.Navigate<ProductDetailViewModel, Product>(product);
        }

        private void OnSearchQueryChanged(object sender, string searchQuery)
        {
            // A blank or whitespace-only query restores the default prompt. Whitespace still
            // counts as length, so it can continue on to autocomplete.
            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                UpdateSearchPromptText();
            }

            // With the minimum of 1, only null or empty text clears everything and cancels any
            // pending run.
            if (searchQuery == null || searchQuery.Length < MinimumNumberCharactersSearch)
            {
                autocompleteLoadingCancellationTokenSource?.Cancel();
                ShouldShowAutocompleteResults = false;
                IsAutocompleteLoading = false;
                AutocompleteResults = null;
                return;
            }

            // Each run gets fresh sources, and its tokens are captured as arguments, so an older
            // run sees its own cancellation and not the new one.
            autocompleteLoadingCancellationTokenSource?.Cancel();
            autocompleteLoadingCancellationTokenSource = new CancellationTokenSource();
            autocompleteAnalyticsCancelationTokenSource?.Cancel();
            autocompleteAnalyticsCancelationTokenSource = new CancellationTokenSource();
            // Not awaited: the handler returns immediately while the run proceeds in the
            // background.
            LoadAutocompleteAndSendAnalytics(
                searchQuery,
                autocompleteLoadingCancellationTokenSource.Token,
                autocompleteAnalyticsCancelationTokenSource.Token);
        }

        private async Task LoadAutocompleteAndSendAnalytics(
            string searchQuery,
            CancellationToken loadingCancellationToken,
            CancellationToken sendEventCancellationToken)
        {
            // Shows the overlay in its loading state at once, before the debounce delay.
            ShouldShowAutocompleteResults = true;
            IsAutocompleteLoading = true;

            await Task.Delay(SearchDelay);
            // A keystroke during the 500 ms wait cancels this run before any request is made.
            if (loadingCancellationToken.IsCancellationRequested)
            {
                return;
            }

            AutocompleteResult result = await LoadAutocomplete(searchQuery);
            // Results for a query the user has since changed are discarded rather than shown.
            if (loadingCancellationToken.IsCancellationRequested)
            {
                return;
            }

            UpdateAutocompleteResultsViewModels(result);
            IsAutocompleteLoading = false;

            // Tracking uses its own token, so it can continue after OnSearch has cancelled
            // loading.
            if (sendEventCancellationToken.IsCancellationRequested)
            {
                return;
            }

            await Task.Delay(TrackAutocompleteEventDelay - SearchDelay);
            if (sendEventCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Fires only if no further keystroke arrived in the extra 1500 ms.
            SendAutocompleteResultsAnalyticsEvent(result, searchQuery);
        }

        private async Task<AutocompleteResult> LoadAutocomplete(string searchQuery)
        {
            // Requests all three kinds of suggestions: categories, brands and products.
            AutocompleteQueryParameters parameters = new AutocompleteQueryParameters
            {
                Query = searchQuery,
                CategoryEnabled = true,
                BrandEnabled = true,
                ProductEnabled = true,
            };
            return await autocompleteService.GetAutocompleteResults(parameters);
        }

        /// <summary>
        /// Builds sections in a fixed order: categories, then brands, then products. A null result
        /// or three empty lists produce null, which also hides the overlay.
        /// </summary>
        private void UpdateAutocompleteResultsViewModels(AutocompleteResult result)
        {
            ListViewGroupViewModel autocompleteResultsViewModel = null;
            if (result != null)
            {
                bool hasProductResults = result.Products != null && result.Products.Count > 0;
                bool hasBrandResults = result.Brands != null && result.Brands.Count > 0;
                bool hasCategoryResults = result.Categories != null && result.Categories.Count > 0;

                if (hasProductResults || hasBrandResults || hasCategoryResults)
                {
                    autocompleteResultsViewModel = new ListViewGroupViewModel();
                    MvxObservableCollection<CellGroupViewModel> sectionViewModels = new MvxObservableCollection<CellGroupViewModel>();

                    if (hasCategoryResults)
                    {
                        // Category and brand entries are wrapped in cell view models with a
                        // localized title and a footer. SelectAutocompleteItem matches on these
                        // wrapper types.
                        MvxObservableCollection<object> cellViewModels = new MvxObservableCollection<object>();
                        foreach (AutocompleteCategory category in result.Categories)
                        {
                            SearchAutocompleteCategoryCellViewModel categoryViewModel = new SearchAutocompleteCategoryCellViewModel
                            {
                                AutocompleteCategory = category
                            };

                            cellViewModels.Add(categoryViewModel);
                        }

                        CellGroupViewModel categoryGroupViewModel = new CellGroupViewModel
                        {
                            GroupTitle = LocalizationConstants.Keyword.AutocompleteSearchCategoryGroupTitle.Localized(),
                            Cells = cellViewModels,
                            HasFooter = true
                        };

                        sectionViewModels.Add(categoryGroupViewModel);
                    }

                    if (hasBrandResults)
                    {
                        MvxObservableCollection<object> cellViewModels = new MvxObservableCollection<object>();
                        foreach (AutocompleteBrand brand in result.Brands)
                        {
                            SearchAutocompleteBrandCellViewModel brandViewModel = new SearchAutocompleteBrandCellViewModel
                            {
                                AutocompleteBrand = brand
                            };

                            cellViewModels.Add(brandViewModel);
                        }

                        CellGroupViewModel brandGroupViewModel = new CellGroupViewModel
                        {
                            GroupTitle = LocalizationConstants.Keyword.AutocompleteSearchBrandGroupTitle.Localized(),
                            Cells = cellViewModels,
                            HasFooter = true
                        };

                        sectionViewModels.Add(brandGroupViewModel);
                    }

                    if (hasProductResults)
                    {
                        // The product section has no title. It holds the raw AutocompleteProduct
                        // objects, which SelectAutocompleteItem matches directly.
                        CellGroupViewModel productGroupViewModel = new CellGroupViewModel();
                        // Rewrites each product's image in place on the result objects. The same
                        // result is later passed to tracking, which reads only counts.
                        result.Products.ForEach(x => x.Image = x.Image.MakeImageUrl(true));
                        productGroupViewModel.Cells = new MvxObservableCollection<object>(result.Products);
                        sectionViewModels.Add(productGroupViewModel);
                    }

                    autocompleteResultsViewModel.SectionViewModels = sectionViewModels;
                }
            }

            ShouldShowAutocompleteResults = autocompleteResultsViewModel != null;
            AutocompleteResults = autocompleteResultsViewModel;
        }

        private void SendAutocompleteResultsAnalyticsEvent(AutocompleteResult result, string searchQuery)
        {
            if (searchQuery.Length >= MinimumNumberSearchCharactersForAutocompleteTracking)
            {
                // Counts default to 0 when a list or the whole result is null. Successful records
                // whether any result object was returned.
                trackingService.TrackEvent(new AnalyticsEvent(
                    AnalyticsConstants.EventSearchAutocomplete,
                    ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertySearchTerm, searchQuery)
                    .WithProperty(AnalyticsConstants.EventPropertyProductResultsCount, (result?.Products?.Count ?? 0).ToString())
                    .WithProperty(AnalyticsConstants.EventPropertyBrandResultsCount, (result?.Brands?.Count ?? 0).ToString())
                    .WithProperty(AnalyticsConstants.EventPropertyCategoryResultsCount, (result?.Categories?.Count ?? 0).ToString())
                    .WithProperty(AnalyticsConstants.EventPropertySuccessful, (result != null).ToString()));
            }
        }
        /// <summary>
        /// Dispatches on the cell type as built in UpdateAutocompleteResultsViewModels. Any other
        /// object is ignored.
        /// </summary>
        private async Task SelectAutocompleteItem(object autocompleteItem)
        {
            if (autocompleteItem is AutocompleteProduct autocompleteProduct)
            {
                await SelectAutocompleteProduct(autocompleteProduct);
            }
            else if (autocompleteItem is SearchAutocompleteBrandCellViewModel brandCell)
            {
                await SelectAutocompleteBrand(brandCell.AutocompleteBrand);
            }
            else if (autocompleteItem is SearchAutocompleteCategoryCellViewModel categoryCell)
            {
                await SelectAutocompleteCategory(categoryCell.AutocompleteCategory);
            }
        }

        private async Task SelectAutocompleteProduct(AutocompleteProduct autocompleteProduct)
        {
            // Every failure here, including an Id that does not parse as a Guid, is reported to
            // tracking instead of propagating.
            try
            {
                ProductQueryParameters parameters = new ProductQueryParameters
                {
                    Expand = "pricing,brand"
                };

                var productId = new Guid(autocompleteProduct.Id);

                // The selection is tracked before the product request, so it is recorded even if
                // loading fails.
                SendSelectAutocompleteItemAnalyticsEvent(
                    AutocompleteItemType.Product,
                    productId,
                    autocompleteProduct.Name);

                GetProductResult productResult = await productService.GetProduct(productId, parameters);

                // Navigates only when the service returns a product. Unlike brand and category
                // selection, the search text is kept.
                if (productResult?.Product != null)
                {
                    Product product = productResult.Product;
                    await navigationService.Navigate<ProductDetailViewModel, Product>(product);
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
        }

        private async Task SelectAutocompleteBrand(AutocompleteBrand autocompleteBrand)
        {
            // Selection stops when there is no brand entry to act on.
            if (autocompleteBrand?.Id == null)
            {
                return;
            }

            var brandId = autocompleteBrand.Id;

            SendSelectAutocompleteItemAnalyticsEvent(
                AutocompleteItemType.Brand,
                brandId,
                autocompleteBrand.Title);

            var brand = await brandService.GetBrand(brandId);

            if (brand != null)
            {
                // Cleared only after the brand has loaded, just before navigating away.
                SearchBarViewModel.ClearSearchText();

                // A brand entry tied to a product line opens that line's product list. Otherwise
                // the brand detail page opens.
                if (autocompleteBrand.ProductLineId != null)
                {
                    BrandProductLine brandProductLine = new BrandProductLine
                    {
                        Id = autocompleteBrand.ProductLineId.Value,
                        Name = autocompleteBrand.ProductLineName
                    };

                    ProductListViewModelParameter vmParameter = new ProductListViewModelParameter
                    {
                        ListType = ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts,
                        BrandProductLine = brandProductLine,
                        Brand = brand
                    };

                    await navigationService.Navigate<ProductListViewModel, ProductListViewModelParameter>(vmParameter);
                }
                else
                {
                    await navigationService.Navigate<BrandDetailViewModel, Jalnotec.Commerce.API.Models.Brand>(brand);
                }
            }
        }

        private async Task SelectAutocompleteCategory(AutocompleteCategory autocompleteCatgory)
        {
            if (autocompleteCatgory?.Id == null)
            {
                return;
            }

            var categoryId = autocompleteCatgory.Id;

            SendSelectAutocompleteItemAnalyticsEvent(
                AutocompleteItemType.Category,
                categoryId,
                autocompleteCatgory.Title);

            Category category = await categoryService.GetCategory(categoryId);

            if (category != null)
            {
                // Categories with subcategories open the subcategory screen. For the others a
                // category list of depth 2 is fetched: an empty or null list opens the category's
                // products, and anything else opens the subcategory screen.
                if (category.SubCategories != null && category.SubCategories.Count > 0)
                {
                    SearchBarViewModel.ClearSearchText();
                    await navigationService.Navigate<SubcategoryViewModel, Category>(category);
                }
                else
                {
                    List<Category> categories = await categoryService.GetCategoryList(category.Id, depth: 2);
                    SearchBarViewModel.ClearSearchText();

                    if (categories == null || categories.Count == 0)
                    {
                        ProductListViewModelParameter vmParameter = new ProductListViewModelParameter
                        {
                            ListType = ProductListViewModelParameter.ProductListType.CategoryProducts,
                            Category = category
                        };

                        await navigationService.Navigate<ProductListViewModel, ProductListViewModelParameter>(vmParameter);
                    }
                    else
                    {
                        await navigationService.Navigate<SubcategoryViewModel, Category>(category);
                    }
                }
            }
        }

        private async Task LoadOriginalQuery()
        {
            // Suppresses suggestions so the original query is not corrected again, then re-enables
            // them after loading.
            includeSuggestionsInQueryResult = false;
            var newQuery = OriginalSearchQuery;

            // The tracking event records the previous query, which is the current corrected one,
            // together with the query being loaded.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSearchSuggestedKeywords, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyPreviousQuery, CurrentSearchQuery)
                .WithProperty(AnalyticsConstants.EventPropertyNewQuery, newQuery));

            await LoadProducts(newQuery);
            includeSuggestionsInQueryResult = true;
        }

        private async Task LoadSuggestedQuery()
        {
            // Suggestions stay enabled for this reload.
            var newQuery = ResultsViewModel.SuggestedSearchTerm;

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSearchSuggestedKeywords, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyPreviousQuery, CurrentSearchQuery)
                .WithProperty(AnalyticsConstants.EventPropertyNewQuery, newQuery));

            await LoadProducts(newQuery);
        }

        private void ShowScanner(bool shouldDelay = false)
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewBarcode, ScreenName));
            // Hides the autocomplete overlay so it is not left behind the scanner.
            ShouldShowAutocompleteResults = false;
            showScannerInteraction.Raise(shouldDelay);
        }

        private void HideScanner()
        {
            hideScannerInteraction.Raise();
        }

        private async Task OnScan((string BarcodeData, string BarcodeFormat) scanResult)
        {
            // Scans that arrive while a load is in progress are dropped.
            if (IsLoading)
            {
                return;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventScanBarcode, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyBarcode, scanResult.BarcodeData)
                .WithProperty(AnalyticsConstants.EventPropertyBarcodeFormat, scanResult.BarcodeFormat));

            // Shows the barcode in the bar without emitting a change event, so no autocomplete run
            // starts.
            SearchBarViewModel.UpdateSearchText(scanResult.BarcodeData, shouldEmitEvent: false);
            HideScanner();
            await OnSearch(scanResult.BarcodeData);

            // When the scan search yields exactly one item, the scanner reopens the next time this
            // view appears.
            shouldResumeScanningOnViewAppearing = ModelList != null && ModelList.Count == 1;
        }

        private void UpdateSearchPromptText()
        {
            // Treats an absent search bar as an empty query.
            if (string.IsNullOrWhiteSpace(SearchBarViewModel?.SearchQuery))
            {
                SearchPromptText = defaultSearchPromptMessage;
            }
            else 
            {
                SearchPromptText = noResultsSearchMessage;
            }
        }

        private void ToggleTorch()
        {
            flashlightService.ToggleFlashlight();
            // Reads the state back from the service rather than flipping the local flag, so the
            // two stay in step.
            IsTorchOn = flashlightService.IsTorchOn;
        }

        private void SendSelectAutocompleteItemAnalyticsEvent(AutocompleteItemType type, Guid id, string name)
        {
            var typeAsString = string.Empty;

            switch (type)
            {
                case AutocompleteItemType.Product:
                    typeAsString = "product";
                    break;
                case AutocompleteItemType.Brand:
                    typeAsString = "brand";
                    break;
                case AutocompleteItemType.Category:
                    typeAsString = "category";
                    break;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSelectSearchAutocompleteItem, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, typeAsString)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, id.ToString())
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, name ?? string.Empty));
        }
    }
}
