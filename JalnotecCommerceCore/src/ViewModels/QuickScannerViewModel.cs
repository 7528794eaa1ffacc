using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// Base of the scan-or-type screens (quick order, VMI count and VMI create order). A value
    /// comes from the barcode scanner, from the search bar or from an autocomplete pick; the
    /// subclass resolves it to an item, and the base keeps the item list, stores it under
    /// StorageQueueKey so it survives a restart, prices the items and adds them to the cart or a
    /// list. Subclasses set ScanningMode, StorageQueueKey, the titles and their overflow menu.
    /// </summary>
    public abstract class QuickScannerViewModel : ViewModelBase
    {
        protected readonly IAutocompleteService autocompleteService;
        protected readonly IProductService productService;
        protected readonly IAuthenticationService authenticationService;
        protected readonly IWishListService wishListService;
        protected readonly ICacheService cacheService;
        protected readonly IFlashlightService flashlightService;
        protected readonly IHapticFeedbackService hapticFeedbackService;

        /// <summary>
        /// Cancelled and replaced on every query change, so an older, slower autocomplete response
        /// cannot overwrite the results for the current text.
        /// </summary>
        private CancellationTokenSource autocompleteLoadingCancellationTokenSource;
        /// <summary>
        /// Set while a scanned or typed value is being resolved; the scanner keeps reporting while
        /// the camera is open, and values arriving meanwhile are dropped.
        /// </summary>
        private bool isProcessingValue;

        private ProductSettings productSettings;
        private bool productPricingEnabled;

        private string productListTitle;
        private SearchBarViewModel searchBarViewModel;
        private MvxObservableCollection<QuickScannerItemViewModel> quickScanList = new MvxObservableCollection<QuickScannerItemViewModel>();
        private bool hasQuickOrderContents;
        private MvxObservableCollection<AutocompleteProduct> autocompleteResults;
        private int autocompleteResultsRowsCount;
        private bool isAutocompleteLoading;
        private bool shouldShowAutocompleteResults;
        private bool shouldShowScanView;
        private bool shouldScrollToTop;
        private ScanState scanState;
        private bool isTorchOn;
        private string instructionsText;
        private string addToCartButtonTitle;

        private MvxCommand showScanViewCommand;
        private MvxCommand cancelScanCommand;
        private MvxAsyncCommand torchCommand;
        private MvxAsyncCommand<AutocompleteProduct> selectAutocompleteItemCommand;
        private MvxCommand<QuickScannerItemViewModel> deleteProductCommand;
        private MvxAsyncCommand addToCartCommand;

        protected QuickScannerViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            IAutocompleteService autocompleteService,
            IProductService productService,
            IAuthenticationService authenticationService,
            ISettingsService settingsService,
            IWishListService wishListService,
            ICacheService cacheService,
            IFlashlightService flashlightService,
            IHapticFeedbackService hapticFeedbackService)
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
            this.autocompleteService = autocompleteService;
            this.productService = productService;
            this.authenticationService = authenticationService;
            this.wishListService = wishListService;
            this.cacheService = cacheService;
            this.flashlightService = flashlightService;
            this.hapticFeedbackService = hapticFeedbackService;
        }

        #region Properties

        /// <summary>
        /// Decides how a new item joins the list and which row layout the view uses.
        /// </summary>
        public abstract ScanningMode ScanningMode { get; }

        /// <summary>
        /// Where the list is stored; subclasses build it per server, user and location.
        /// </summary>
        public abstract string StorageQueueKey { get; }

        /// <summary>
        /// Search delay, minimum query length and the storage key; built in Initialize, when the
        /// subclass can already work out its key.
        /// </summary>
        protected QuickScannerOptions Options { get; private set; }

        public string ProductListTitle
        {
            get => productListTitle;
            set
            {
                productListTitle = value;
                RaisePropertyChanged(() => ProductListTitle);
            }
        }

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
        /// The items, newest first.
        /// </summary>
        public MvxObservableCollection<QuickScannerItemViewModel> QuickScanList
        {
            get => quickScanList;
            set
            {
                quickScanList = value;
                RaisePropertyChanged(() => QuickScanList);
            }
        }

        public bool HasQuickOrderContents
        {
            get => hasQuickOrderContents;
            set
            {
                hasQuickOrderContents = value;
                RaisePropertyChanged(() => HasQuickOrderContents);
            }
        }

        public MvxObservableCollection<AutocompleteProduct> AutocompleteResults
        {
            get => autocompleteResults;
            set
            {
                autocompleteResults = value;
                RaisePropertyChanged(() => AutocompleteResults);
            }
        }

        /// <summary>
        /// The view sizes the dropdown from this; 0 while loading asks for the full height.
        /// </summary>
        public int AutocompleteResultsRowsCount
        {
            get => autocompleteResultsRowsCount;
            set
            {
                autocompleteResultsRowsCount = value;
                RaisePropertyChanged(() => AutocompleteResultsRowsCount);
            }
        }

        public bool IsAutocompleteLoading
        {
            get => isAutocompleteLoading;
            set
            {
                isAutocompleteLoading = value;
                RaisePropertyChanged(() => IsAutocompleteLoading);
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

        /// <summary>
        /// True opens the camera scanner; false closes it.
        /// </summary>
        public bool ShouldShowScanView
        {
            get => shouldShowScanView;
            set
            {
                shouldShowScanView = value;
                RaisePropertyChanged(() => ShouldShowScanView);
            }
        }

        /// <summary>
        /// Each true value asks the view to scroll the list back to the newest item.
        /// </summary>
        public bool ShouldScrollToTop
        {
            get => shouldScrollToTop;
            set
            {
                shouldScrollToTop = value;
                RaisePropertyChanged(() => ShouldScrollToTop);
            }
        }

        /// <summary>
        /// The outcome of the latest scan or typed value, for the scanner's feedback.
        /// </summary>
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

        /// <summary>
        /// The store's quick order instructions, shown while the list is empty.
        /// </summary>
        public string InstructionsText
        {
            get => instructionsText;
            set
            {
                instructionsText = value;
                RaisePropertyChanged(() => InstructionsText);
            }
        }

        public string AddToCartButtonTitle
        {
            get => addToCartButtonTitle;
            set
            {
                addToCartButtonTitle = value;
                RaisePropertyChanged(() => AddToCartButtonTitle);
            }
        }

        public MvxCommand ShowScanViewCommand => showScanViewCommand = showScanViewCommand
            ?? new MvxCommand(ShowScanView);

        public MvxCommand CancelScanCommand => cancelScanCommand = cancelScanCommand
            ?? new MvxCommand(HideScanView);

        public MvxAsyncCommand TorchCommand => torchCommand = torchCommand
            ?? new MvxAsyncCommand(ToggleTorch);

        public MvxAsyncCommand<AutocompleteProduct> SelectAutocompleteItemCommand => selectAutocompleteItemCommand = selectAutocompleteItemCommand
            ?? new MvxAsyncCommand<AutocompleteProduct>(SelectAutocompleteItem);

        public MvxCommand<QuickScannerItemViewModel> DeleteProductCommand => deleteProductCommand = deleteProductCommand
            ?? new MvxCommand<QuickScannerItemViewModel>(async item => await DeleteProduct(item));

        public MvxAsyncCommand AddToCartCommand => addToCartCommand = addToCartCommand
            ?? new MvxAsyncCommand(AddToCart);

        #endregion

        #region Lifecycle

        /// <summary>
        /// Reads the settings the rows need before the stored list is rebuilt, so restored items
        /// get the right pricing and availability flags.
        /// </summary>
        public override async Task Initialize()
        {
            Options = new QuickScannerOptions(StorageQueueKey);
            SetupSearchBarViewModel();

            await base.Initialize();
            HasOverflowMenu = true;

            IsLoading = true;
            try
            {
                productSettings = await GetProductSettings();
                productPricingEnabled = (await appConfigurationService.ProductPricingEnabled()) ?? false;
                InstructionsText = await websiteService.GetSiteMessage(SiteMessageConstants.NameQuickOrderInstructions, SiteMessageConstants.DefaultValueQuickOrderInstructions);

                await LoadQuickScanList();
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

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            AddToCartButtonTitle = ScanningMode == ScanningMode.Create
                ? LocalizationConstants.Keyword.AddToCartAndCheckout.Localized()
                : LocalizationConstants.Keyword.AddToCart.Localized();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        /// <summary>
        /// Detaches the search bar so a destroyed screen no longer reacts to typing.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                autocompleteLoadingCancellationTokenSource?.Cancel();
                if (SearchBarViewModel != null)
                {
                    SearchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;
                }
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        /// <summary>
        /// The create-order screen offers to clear the order; the other screens replace the items.
        /// </summary>
        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            toolMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ClearOrder.Localized(),
                    Action = RemoveAllProducts
                }
            };

            return toolMenu;
        }

        private void SetupSearchBarViewModel()
        {
            SearchBarViewModel = new SearchBarViewModel
            {
                CancelCommand = CancelCommand,
                OverflowCommand = OverflowMenuCommand,
                ScanCommand = ShowScanViewCommand,
                SearchCommand = new MvxAsyncCommand<string>(ProcessSearchQuery),
                FilteringEnabled = false,
                SortingEnabled = false
            };
            SearchBarViewModel.OnSearchQueryChanged += OnSearchQueryChanged;
        }

        #endregion

        #region Scanning and search

        /// <summary>
        /// Called by the view for each barcode the camera reads. Empty values and values arriving
        /// while another one is being resolved are dropped.
        /// </summary>
        public async void ProcessScannedValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || isProcessingValue)
            {
                return;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventScanBarcode, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyBarcode, value));

            await ProcessValue(value);
        }

        /// <summary>
        /// Resolves a value typed in the search bar like a scanned one. The search text is cleared
        /// once the value was found.
        /// </summary>
        private async Task ProcessSearchQuery(string searchQuery)
        {
            if (string.IsNullOrWhiteSpace(searchQuery) || isProcessingValue)
            {
                return;
            }

            autocompleteLoadingCancellationTokenSource?.Cancel();
            IsAutocompleteLoading = false;
            ShouldShowAutocompleteResults = false;

            if (await ProcessValue(searchQuery))
            {
                ClearSearchText();
            }
        }

        private async Task<bool> ProcessValue(string value)
        {
            isProcessingValue = true;
            try
            {
                RefreshOnlineStatus();
                if (IsOffline)
                {
                    DisplayOfflinePopup();
                    return false;
                }

                return await DoProcessScanned(value.Trim());
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
                ScanState = ScanState.Fail;
                return false;
            }
            finally
            {
                isProcessingValue = false;
            }
        }

        /// <summary>
        /// Looks the value up as a product search. One hit, or the hit whose number matches the
        /// value exactly, is checked and added; no hit or several hits show an alert, and the state
        /// goes Fail then Idle once the alert is dismissed. Returns true whenever a single product
        /// was found, whatever the add check then decides.
        /// </summary>
        protected virtual async Task<bool> DoProcessScanned(string currentValue)
        {
            var result = await productService.GetProducts(new ProductsQueryParameters
            {
                Query = currentValue,
                Expand = new List<string> { "pricing" }
            }).ConfigureAwait(true);

            var products = result?.Products;
            if (products == null || products.Count == 0)
            {
                ScanState = ScanState.Fail;
                await platformService.DisplayAlertAsync(null, string.Format(LocalizationConstants.Keyword.NotFoundForSearch.Localized(), currentValue), LocalizationConstants.Keyword.OK.Localized()).ConfigureAwait(true);
                ScanState = ScanState.Idle;
                return false;
            }

            var product = products.Count == 1
                ? products[0]
                : products.FirstOrDefault(p => string.Equals(p.ERPNumber, currentValue, StringComparison.OrdinalIgnoreCase));
            if (product == null)
            {
                ScanState = ScanState.Fail;
                await platformService.DisplayAlertAsync(null, string.Format(LocalizationConstants.Keyword.TooManyResultsForSearch.Localized(), currentValue), LocalizationConstants.Keyword.OK.Localized()).ConfigureAwait(true);
                ScanState = ScanState.Idle;
                return false;
            }

            ShouldShowAutocompleteResults = false;
            if (await CheckProductIfAddPossible(product).ConfigureAwait(true))
            {
                hapticFeedbackService.PerformFeedback(HapticType.Success);
                ScanState = ScanState.Success;
                ShouldScrollToTop = true;
            }

            return true;
        }

        /// <summary>
        /// Reloads the picked product by its id and puts it through the add check.
        /// </summary>
        protected virtual async Task DoProcessAutocomplete(AutocompleteProduct autocompleteProduct)
        {
            if (!Guid.TryParse(autocompleteProduct?.Id, out var productId))
            {
                return;
            }

            var result = await productService.GetProduct(productId, new ProductQueryParameters
            {
                Expand = "pricing"
            }).ConfigureAwait(true);

            if (await CheckProductIfAddPossible(result?.Product).ConfigureAwait(true))
            {
                hapticFeedbackService.PerformFeedback(HapticType.Success);
                ScanState = ScanState.Success;
                ShouldScrollToTop = true;
            }
        }

        /// <summary>
        /// Product suggestions for the typed text, with image paths made absolute.
        /// </summary>
        protected virtual async Task<IList<AutocompleteProduct>> GetAutoCompletProduct(string searchQuery)
        {
            var result = await autocompleteService.GetAutocompleteResults(new AutocompleteQueryParameters
            {
                Query = searchQuery,
                ProductEnabled = true,
                BrandEnabled = false,
                CategoryEnabled = false
            }).ConfigureAwait(true);

            var products = result?.Products?.ToList() ?? new List<AutocompleteProduct>();
            foreach (var product in products)
            {
                product.Image = product.Image.MakeImageUrl(true);
            }

            return products;
        }

        /// <summary>
        /// Decides whether a product may join the list and adds it. Missing, open-configuration
        /// and unorderable products show the store's message; a style parent first asks for a
        /// variant, and the chosen variant is what gets added. Returns true when an item was
        /// added.
        /// </summary>
        protected async Task<bool> CheckProductIfAddPossible(Product product)
        {
            if (product == null)
            {
                await DisplayScanFailure(SiteMessageConstants.NameProductNotFound, SiteMessageConstants.DefaultValueProductNotFound);
                return false;
            }

            if (product.IsConfigured && !product.IsFixedConfiguration)
            {
                await DisplayScanFailure(SiteMessageConstants.NameQuickOrderCannotOrderConfigurable, SiteMessageConstants.DefaultValueQuickOrderCannotOrderConfigurable);
                return false;
            }

            if (product.IsStyleProductParent)
            {
                var styledProduct = await navigationService.Navigate<ProductVariantPickerViewModel, Product, StyledProduct>(product);
                if (styledProduct == null)
                {
                    return false;
                }

                var styledResult = await productService.GetProduct(styledProduct.ProductId, new ProductQueryParameters
                {
                    Expand = "pricing"
                }).ConfigureAwait(true);
                product = styledResult?.Product;
                if (product == null)
                {
                    await DisplayScanFailure(SiteMessageConstants.NameProductNotFound, SiteMessageConstants.DefaultValueProductNotFound);
                    return false;
                }
            }

            if (!product.CanAddToCart)
            {
                await DisplayScanFailure(SiteMessageConstants.NameQuickOrderCannotOrderUnavailable, SiteMessageConstants.DefaultValueQuickOrderCannotOrderUnavailable);
                return false;
            }

            await InsertItemIntoQuickScannerList(ConvertProductToQuickScannerItem(product, 1));
            return true;
        }

        private async Task DisplayScanFailure(string siteMessageName, string defaultValue)
        {
            ScanState = ScanState.Fail;
            var message = await websiteService.GetSiteMessage(siteMessageName, defaultValue);
            await platformService.DisplayAlertAsync(null, message, LocalizationConstants.Keyword.OK.Localized()).ConfigureAwait(true);
            ScanState = ScanState.Idle;
        }

        private void ShowScanView()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewBarcode, ScreenName));
            ShouldShowAutocompleteResults = false;
            ScanState = ScanState.Idle;
            ShouldShowScanView = true;
        }

        private void HideScanView()
        {
            ShouldShowScanView = false;
        }

        private async Task ToggleTorch()
        {
            await flashlightService.ToggleFlashlight();
            // Read back from the service, so the state follows the actual torch.
            IsTorchOn = flashlightService.IsTorchOn;
        }

        private void ClearSearchText()
        {
            SearchBarViewModel.UpdateSearchText(string.Empty, false);
            SearchBarViewModel.ClearSearchText();
        }

        private void OnSearchQueryChanged(object sender, string searchQuery)
        {
            autocompleteLoadingCancellationTokenSource?.Cancel();

            if (string.IsNullOrWhiteSpace(searchQuery) || searchQuery.Trim().Length < Options.MinimumNumberCharactersSearch)
            {
                ShouldShowAutocompleteResults = false;
                IsAutocompleteLoading = false;
                AutocompleteResults = null;
                return;
            }

            autocompleteLoadingCancellationTokenSource = new CancellationTokenSource();
            // Deliberately not awaited; the task checks its token after each await to find out
            // whether it is still current.
            LoadAutocomplete(searchQuery.Trim(), autocompleteLoadingCancellationTokenSource.Token);
        }

        /// <summary>
        /// The dropdown opens at full height with its spinner at once, then waits out the search
        /// delay before asking for suggestions. An empty result closes it again.
        /// </summary>
        private async Task LoadAutocomplete(string searchQuery, CancellationToken cancellationToken)
        {
            try
            {
                AutocompleteResultsRowsCount = 0;
                ShouldShowAutocompleteResults = true;
                IsAutocompleteLoading = true;

                await Task.Delay(Options.SearchDelay);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                var products = await GetAutoCompletProduct(searchQuery);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                AutocompleteResults = new MvxObservableCollection<AutocompleteProduct>(products ?? new List<AutocompleteProduct>());
                AutocompleteResultsRowsCount = AutocompleteResults.Count;
                IsAutocompleteLoading = false;
                ShouldShowAutocompleteResults = AutocompleteResults.Count > 0;
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
                IsAutocompleteLoading = false;
                ShouldShowAutocompleteResults = false;
            }
        }

        private async Task SelectAutocompleteItem(AutocompleteProduct autocompleteProduct)
        {
            if (autocompleteProduct == null || isProcessingValue)
            {
                return;
            }

            autocompleteLoadingCancellationTokenSource?.Cancel();
            ShouldShowAutocompleteResults = false;
            ClearSearchText();

            isProcessingValue = true;
            try
            {
                await DoProcessAutocomplete(autocompleteProduct);
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                isProcessingValue = false;
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// Builds a row for a product in the given quantity. The unit is the one asked for, else
        /// the product's selected or base unit, else the first one; it is set before the price so
        /// the price text uses it.
        /// </summary>
        protected QuickScannerItemViewModel ConvertProductToQuickScannerItem(Product product, int quantity, string unitOfMeasure = null)
        {
            var item = Mvx.IoCProvider.IoCConstruct<QuickScannerItemViewModel>();
            item.CanSeePrices = productPricingEnabled;
            item.Product = product;

            var unitOfMeasures = new MvxObservableCollection<ProductUnitOfMeasure>(product?.ProductUnitOfMeasures ?? new List<ProductUnitOfMeasure>());
            item.ProductUnitOfMeasures = unitOfMeasures;
            var wantedUnitOfMeasure = unitOfMeasure ?? product?.SelectedUnitOfMeasure ?? product?.UnitOfMeasure;
            item.SelectedUnitOfMeasure = unitOfMeasures.FirstOrDefault(u => string.Equals(u.UnitOfMeasure, wantedUnitOfMeasure, StringComparison.OrdinalIgnoreCase))
                ?? unitOfMeasures.FirstOrDefault();

            item.QuantityOrdered = quantity;
            item.Availability = item.SelectedUnitOfMeasure?.Availability ?? product?.Availability;
            item.ShowInventoryAvailability = productSettings?.ShowInventoryAvailability ?? false;
            item.Pricing = product?.Pricing;

            SubscribeToItem(item);
            return item;
        }

        /// <summary>
        /// Builds a row for a VMI bin; the row shows the bin's product and keeps the bin.
        /// </summary>
        protected QuickScannerItemViewModel ConvertVmiBinToQuickScannerItem(VmiBinModel vmiBin, int quantity)
        {
            var item = ConvertProductToQuickScannerItem(vmiBin?.Product, quantity);
            item.VmiBin = vmiBin;
            return item;
        }

        /// <summary>
        /// Puts an item at the top of the list. In count mode a newer count replaces the row of the
        /// same bin; otherwise a row for the same product and unit takes the added quantity and
        /// moves to the top. The list is stored and the item repriced afterwards.
        /// </summary>
        protected async Task InsertItemIntoQuickScannerList(QuickScannerItemViewModel item)
        {
            if (item == null)
            {
                return;
            }

            if (ScanningMode == ScanningMode.Count)
            {
                var sameBinItem = QuickScanList.FirstOrDefault(i => i.VmiBin != null && item.VmiBin != null && i.VmiBin.Id == item.VmiBin.Id);
                if (sameBinItem != null)
                {
                    UnsubscribeFromItem(sameBinItem);
                    QuickScanList.Remove(sameBinItem);
                }
            }
            else
            {
                var sameProductItem = QuickScanList.FirstOrDefault(i => i.Product != null
                    && item.Product != null
                    && i.Product.Id == item.Product.Id
                    && i.SelectedUnitOfMeasure?.UnitOfMeasure == item.SelectedUnitOfMeasure?.UnitOfMeasure);
                if (sameProductItem != null)
                {
                    sameProductItem.QuantityOrdered += item.QuantityOrdered;
                    UnsubscribeFromItem(item);
                    QuickScanList.Remove(sameProductItem);
                    item = sameProductItem;
                }
            }

            QuickScanList.Insert(0, item);
            UpdateListState();
            ShouldScrollToTop = true;

            await PersistQuickScanList();
            await UpdateItemPricing(item);
        }

        /// <summary>
        /// Called by the view when a unit is picked for a row; the row's availability and price
        /// follow the unit.
        /// </summary>
        public async Task SelectUnitOfMeasure(QuickScannerItemViewModel item, ProductUnitOfMeasure unitOfMeasure)
        {
            if (item == null || unitOfMeasure == null)
            {
                return;
            }

            item.SelectedUnitOfMeasure = unitOfMeasure;
            item.Availability = unitOfMeasure.Availability ?? item.Product?.Availability;

            await PersistQuickScanList();
            await UpdateItemPricing(item);
        }

        /// <summary>
        /// Does nothing here; the count screen opens a new count for the row's bin.
        /// </summary>
        protected virtual void NewCountProductItem(QuickScannerItemViewModel productViewModel)
        {
        }

        private async Task DeleteProduct(QuickScannerItemViewModel item)
        {
            if (item == null || !QuickScanList.Contains(item))
            {
                return;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventDeleteProduct, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, item.ProductNumber));

            UnsubscribeFromItem(item);
            QuickScanList.Remove(item);
            UpdateListState();

            await PersistQuickScanList();
        }

        /// <summary>
        /// Prices the row for its quantity and unit. Without pricing rights, or for a product that
        /// needs a quote, the row keeps the texts its pricing setter gives.
        /// </summary>
        private async Task UpdateItemPricing(QuickScannerItemViewModel item)
        {
            if (item?.Product == null || !productPricingEnabled || item.Product.QuoteRequired)
            {
                return;
            }

            try
            {
                item.IsLoadingPrice = true;

                var productId = item.Product.Id;
                var result = await productService.GetProductRealTimePrices(new List<ProductPriceQueryParameter>
                {
                    new ProductPriceQueryParameter
                    {
                        ProductId = productId,
                        QtyOrdered = item.QuantityOrdered,
                        UnitOfMeasure = item.SelectedUnitOfMeasure?.UnitOfMeasure ?? item.Product.UnitOfMeasure
                    }
                });

                var pricing = result?.RealTimePricingResults?.FirstOrDefault(p => p.ProductId.Equals(productId));
                if (pricing != null)
                {
                    item.Pricing = pricing;
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                item.IsLoadingPrice = false;
            }
        }

        private void SubscribeToItem(QuickScannerItemViewModel item)
        {
            item.UpdateQuantityOrderedHandler += ItemQuantityChangedHandler;
            item.NewCountHandler += ItemNewCountHandler;
            item.RemoveHandler += ItemRemoveHandler;
        }

        private void UnsubscribeFromItem(QuickScannerItemViewModel item)
        {
            item.UpdateQuantityOrderedHandler -= ItemQuantityChangedHandler;
            item.NewCountHandler -= ItemNewCountHandler;
            item.RemoveHandler -= ItemRemoveHandler;
        }

        /// <summary>
        /// A quantity of zero asks before removing the row; keeping it restores the quantity saved
        /// before it dropped to zero.
        /// </summary>
        private async void ItemQuantityChangedHandler(object sender, EventArgs args)
        {
            if (!(sender is QuickScannerItemViewModel item))
            {
                return;
            }

            if (item.QuantityOrdered <= 0)
            {
                var action = await platformService.DisplayAlertAsync(
                    LocalizationConstants.Keyword.RemoveItem.Localized(),
                    LocalizationConstants.Keyword.RemoveItemInfoMessage.Localized(),
                    LocalizationConstants.Keyword.OK.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());

                if (action == AlertAction.Ok)
                {
                    await DeleteProduct(item);
                }
                else
                {
                    item.QuantityOrdered = item.PreviousQty > 0 ? item.PreviousQty : 1;
                }

                return;
            }

            await PersistQuickScanList();
            await UpdateItemPricing(item);
        }

        private void ItemNewCountHandler(object sender, EventArgs args)
        {
            NewCountProductItem(sender as QuickScannerItemViewModel);
        }

        private async void ItemRemoveHandler(object sender, EventArgs args)
        {
            await DeleteProduct(sender as QuickScannerItemViewModel);
        }

        private void UpdateListState()
        {
            HasQuickOrderContents = QuickScanList.Count > 0;
        }

        private List<AddCartLine> MakeAddCartLines()
        {
            return QuickScanList
                .Where(i => i.Product != null && i.QuantityOrdered > 0)
                .Select(i => new AddCartLine
                {
                    ProductId = i.Product.Id,
                    QtyOrdered = i.QuantityOrdered,
                    UnitOfMeasure = i.SelectedUnitOfMeasure?.UnitOfMeasure ?? i.Product.UnitOfMeasure,
                    SectionOptions = new List<SectionOptionDto>()
                })
                .ToList();
        }

        #endregion

        #region Cart, list and clearing

        /// <summary>
        /// Adds every row to the cart. Shoppers who may not add to cart are asked to sign in. On
        /// success the rows move to the cart, so the list is emptied; the create-order screen then
        /// closes and shows the cart tab.
        /// </summary>
        private async Task AddToCart()
        {
            if (QuickScanList.Count == 0)
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.QuickOrderBasketEmpty.Localized(), 3);
                return;
            }

            if (!((await appConfigurationService.AddToCartEnabled()) ?? false))
            {
                await DisplayNotSignedInAlert(LocalizationConstants.Keyword.PleaseSignInCheckout.Localized(), TabIndex.Cart, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, true);
                return;
            }

            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            var addCartLines = MakeAddCartLines();
            foreach (var item in QuickScanList)
            {
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventAddToCart, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyProductNumber, item.ProductNumber));
            }

            IsLoading = true;
            IList<CartLine> cartLines = null;
            try
            {
                cartLines = await cartLineService.AddCartLineCollection(addCartLines);
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                IsLoading = false;
            }

            if (cartLines == null || cartLines.Count == 0)
            {
                var failMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartFail, SiteMessageConstants.DefaultValueAddToCartFail);
                platformService.DisplayToast(failMessage, 3);
                return;
            }

            if (cartLines.Any(o => o.IsQtyAdjusted))
            {
                var qtyAdjustedMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartQuantityAdjusted, SiteMessageConstants.DefaultValueAddToCartQuantityAdjusted);
                await platformService.DisplayAlertAsync(string.Empty, qtyAdjustedMessage, LocalizationConstants.Keyword.OK.Localized());
            }

            var successMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartAllProductsSuccess, SiteMessageConstants.DefaultValueAddToCartAllProductsSuccess);
            platformService.DisplayToast(successMessage, 3);

            await ClearQuickScanList();

            if (ScanningMode == ScanningMode.Create)
            {
                await navigationService.Close(this);
                platformService.ShowTab(TabIndex.Cart);
            }
        }

        /// <summary>
        /// Lists need a signed-in shopper; the rows go to a list through the shared add-to-list
        /// flow.
        /// </summary>
        protected async void AddToList()
        {
            if (!await authenticationService.IsAuthenticatedAsync())
            {
                await DisplayNotSignedInAlert(LocalizationConstants.Keyword.PleaseSignInBeforeAddingToList.Localized(), TabIndex.Shop, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, true);
                return;
            }

            if (QuickScanList.Count == 0)
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.QuickOrderBasketEmpty.Localized(), 3);
                return;
            }

            await WishListAddToHelper.SetupAddToListPresentation(
                new WishListAddToCartCollection
                {
                    WishListLines = MakeAddCartLines()
                },
                settingsService,
                navigationService,
                wishListService,
                platformService,
                websiteService);
        }

        /// <summary>
        /// Empties the list after the shopper confirms.
        /// </summary>
        protected async void RemoveAllProducts()
        {
            if (QuickScanList.Count == 0)
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.QuickOrderBasketEmpty.Localized(), 3);
                return;
            }

            var action = await platformService.DisplayAlertAsync(
                string.Empty,
                LocalizationConstants.Keyword.RemoveAllQuickOrderProductsQuestion.Localized(),
                LocalizationConstants.Keyword.OK.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());

            if (action == AlertAction.Ok)
            {
                await ClearQuickScanList();
            }
        }

        /// <summary>
        /// Empties the count history.
        /// </summary>
        protected async void ClearHistory()
        {
            await ClearQuickScanList();
        }

        private async Task ClearQuickScanList()
        {
            foreach (var item in QuickScanList)
            {
                UnsubscribeFromItem(item);
            }

            QuickScanList.Clear();
            UpdateListState();

            await PersistQuickScanList();
        }

        #endregion

        #region Storage

        /// <summary>
        /// What is stored for one row. A bin row keeps the bin, which carries its product.
        /// </summary>
        private class QuickScannerStoredItem
        {
            public Product Product { get; set; }

            public VmiBinModel VmiBin { get; set; }

            public int QuantityOrdered { get; set; }

            public string UnitOfMeasure { get; set; }
        }

        /// <summary>
        /// Stores the rows as JSON under the options' key. Failures are tracked and the list stays
        /// as it is on screen.
        /// </summary>
        protected async Task PersistQuickScanList()
        {
            try
            {
                var storedItems = QuickScanList.Select(i => new QuickScannerStoredItem
                {
                    Product = i.VmiBin == null ? i.Product : null,
                    VmiBin = i.VmiBin,
                    QuantityOrdered = i.QuantityOrdered,
                    UnitOfMeasure = i.SelectedUnitOfMeasure?.UnitOfMeasure
                }).ToList();

                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(storedItems));
                await cacheService.PersistData(Options.StorageQueueKey, bytes);
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
        }

        /// <summary>
        /// Rebuilds the rows stored under the options' key and prices them again, since prices may
        /// have changed since they were stored.
        /// </summary>
        private async Task LoadQuickScanList()
        {
            var items = new List<QuickScannerItemViewModel>();

            var data = await cacheService.LoadPersistedData(Options.StorageQueueKey);
            if (data != null && data.Length > 0)
            {
                var storedItems = JsonConvert.DeserializeObject<List<QuickScannerStoredItem>>(Encoding.UTF8.GetString(data, 0, data.Length));
                foreach (var storedItem in storedItems ?? new List<QuickScannerStoredItem>())
                {
                    if (storedItem.VmiBin != null)
                    {
                        var binItem = ConvertVmiBinToQuickScannerItem(storedItem.VmiBin, storedItem.QuantityOrdered);
                        binItem.SelectedUnitOfMeasure = binItem.ProductUnitOfMeasures.FirstOrDefault(u => u.UnitOfMeasure == storedItem.UnitOfMeasure) ?? binItem.SelectedUnitOfMeasure;
                        items.Add(binItem);
                    }
                    else if (storedItem.Product != null)
                    {
                        items.Add(ConvertProductToQuickScannerItem(storedItem.Product, storedItem.QuantityOrdered, storedItem.UnitOfMeasure));
                    }
                }
            }

            QuickScanList = new MvxObservableCollection<QuickScannerItemViewModel>(items);
            UpdateListState();

            await Task.WhenAll(items.Select(UpdateItemPricing));
        }

        #endregion
    }
}
