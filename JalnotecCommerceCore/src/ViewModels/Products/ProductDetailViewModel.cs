using System;
using System.Collections.Generic;
using System.Linq;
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
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    /// <summary>
    /// Product detail screen. It loads the full product for the id it is given and lays the page
    /// out as a list of part view models: general info, price, style traits, configuration,
    /// add-to-cart, add-to-list, description, attributes, specifications, documents and
    /// recommended products. It owns the add-to-cart command and follows the shopper's style,
    /// configuration, quantity and unit-of-measure choices.
    /// </summary>
    public class ProductDetailViewModel : ViewModelBase<Product>
    {
        private const string ProductDetailExpand = "documents,specifications,styledproducts,htmlcontent,attributes,crosssells,pricing,brand";

        private readonly IProductService productService;
        private readonly IAuthenticationService authenticationService;
        private readonly ICartService cartService;
        private readonly IWishListService wishListService;

        /// <summary>
        /// The product passed in, then the fully loaded product. Callers such as the wish list and
        /// the order detail pass a product with only its id set.
        /// </summary>
        private Product product;
        /// <summary>
        /// The variant matching the chosen style values; null until every trait has a value.
        /// </summary>
        private StyledProduct styledProduct;
        /// <summary>
        /// One entry per style trait id; a null value means nothing is chosen for that trait.
        /// </summary>
        private Dictionary<Guid, StyleValue> selectedStyleValues = new Dictionary<Guid, StyleValue>();

        private ProductSettings productSettings;
        private bool productPricingEnabled;
        private bool addToCartEnabled;
        private bool hasCheckout;
        private RealTimeSupport? realTimeSupport;

        private ProductDetailsGeneralInfoViewModel generalInfoViewModel;
        private ProductDetailPriceViewModel priceViewModel;
        private ProductDetailStyleTraitsViewModel styleTraitsViewModel;
        private ProductDetailStandardConfigurationViewModel standardConfigurationViewModel;
        private ProductDetailAddToCartViewModel addToCartViewModel;
        private DefaultButtonViewModel addToListButtonViewModel;
        private ProductSelectionViewModel recommendedProductsViewModel;

        private MvxObservableCollection<object> detailItems = new MvxObservableCollection<object>();
        private string productNumber;
        private bool shouldPresentQuantityPricing;
        private ProductPriceDto productPricing;
        private ProductWarehouseInventoryViewModel productWarehouseInventoryViewModel;

        protected override string ScreenName => AnalyticsConstants.ScreenNameProductDetail;

        /// <summary>
        /// Null until the product is loaded.
        /// </summary>
        protected override string WebsitePath => product?.ProductDetailUrl;

        /// <summary>
        /// The rows of the page, in display order. The view rebuilds its list when the count
        /// changes.
        /// </summary>
        public MvxObservableCollection<object> DetailItems
        {
            get => detailItems;
            set
            {
                detailItems = value;
                RaisePropertyChanged(() => DetailItems);
            }
        }

        /// <summary>
        /// The number of the product or, once a variant is chosen, of the variant; used for
        /// analytics.
        /// </summary>
        public string ProductNumber
        {
            get => productNumber;
            set
            {
                productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        /// <summary>
        /// Each true value asks the view to show the quantity pricing panel for ProductPricing.
        /// </summary>
        public bool ShouldPresentQuantityPricing
        {
            get => shouldPresentQuantityPricing;
            set
            {
                shouldPresentQuantityPricing = value;
                RaisePropertyChanged(() => ShouldPresentQuantityPricing);
            }
        }

        /// <summary>
        /// The latest price of the product in the chosen quantity and unit, with its break prices.
        /// </summary>
        public ProductPriceDto ProductPricing
        {
            get => productPricing;
            set
            {
                productPricing = value;
                RaisePropertyChanged(() => ProductPricing);
            }
        }

        public ProductWarehouseInventoryViewModel ProductWarehouseInventoryViewModel
        {
            get => productWarehouseInventoryViewModel;
            set
            {
                productWarehouseInventoryViewModel = value;
                RaisePropertyChanged(() => ProductWarehouseInventoryViewModel);
            }
        }

        /// <summary>
        /// The product that goes into the cart or a list: the chosen variant, or the product
        /// itself.
        /// </summary>
        private Guid CurrentProductId => styledProduct?.ProductId ?? product?.Id ?? Guid.Empty;

        public ProductDetailViewModel(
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
            ISettingsService settingsService,
            IProductService productService,
            IAuthenticationService authenticationService,
            ICartService cartService,
            IWishListService wishListService)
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
            this.productService = productService;
            this.authenticationService = authenticationService;
            this.cartService = cartService;
            this.wishListService = wishListService;
        }

        /// <summary>
        /// Only stores the product; Initialize loads it in full by its id.
        /// </summary>
        public override void Prepare(Product parameter)
        {
            product = parameter;
            Title = parameter?.ShortDescription;
        }

        /// <summary>
        /// The warehouse panel view model is created before the load so the price row can open it
        /// as soon as it is shown.
        /// </summary>
        public override async Task Initialize()
        {
            ProductWarehouseInventoryViewModel = Mvx.IoCProvider.IoCConstruct<ProductWarehouseInventoryViewModel>();
            ProductWarehouseInventoryViewModel.ParentScreenName = ScreenName;

            await base.Initialize();
            HasOverflowMenu = true;

            await LoadProduct();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, ProductNumber);
            trackingService.TrackEvent(analyticsEvent);
        }

        /// <summary>
        /// The quantity handler is detached only when the view is finishing, so a recreated view
        /// still updates the subtotal.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing && addToCartViewModel != null)
            {
                addToCartViewModel.QuantityTextChanged -= QuantityTextChangedHandler;
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            if (addToCartViewModel != null)
            {
                UpdateAddToCartState();
                addToCartViewModel.SubtotalTitleText = LocalizationConstants.Keyword.Subtotal.Localized();
                addToCartViewModel.UnitOfMeasurePickerTitle = LocalizationConstants.Keyword.UnitOfMeasure.Localized();
            }

            if (addToListButtonViewModel != null)
            {
                addToListButtonViewModel.ButtonText = LocalizationConstants.Keyword.AddToList.Localized();
            }

            if (recommendedProductsViewModel != null)
            {
                recommendedProductsViewModel.Title = LocalizationConstants.Keyword.RecommendedProducts.Localized();
            }
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            toolMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.AddToList.Localized(),
                    Action = async () => await AddToList()
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = ViewOnWebsite
                }
            };

            return toolMenu;
        }

        #region Loading

        /// <summary>
        /// Settings are read first because building the rows depends on them. A product that cannot
        /// be loaded shows the offline message or the error popup and leaves the page empty.
        /// </summary>
        private async Task LoadProduct()
        {
            if (product == null)
            {
                return;
            }

            try
            {
                RefreshOnlineStatus();
                IsLoading = true;

                productSettings = await GetProductSettings();
                productPricingEnabled = (await appConfigurationService.ProductPricingEnabled()) ?? false;
                addToCartEnabled = (await appConfigurationService.AddToCartEnabled()) ?? false;
                hasCheckout = await appConfigurationService.HasCheckout();
                realTimeSupport = await appConfigurationService.GetRealtimeSupportType();

                var result = await productService.GetProduct(product.Id, new ProductQueryParameters
                {
                    Expand = ProductDetailExpand
                });

                if (result?.Product == null)
                {
                    DoesDataLoadingFailed = true;
                    if (IsOffline)
                    {
                        ShowOfflineMessage = true;
                    }
                    else
                    {
                        DisplayDataErrorPopup();
                    }

                    return;
                }

                product = result.Product;
                styledProduct = null;
                Title = product.ShortDescription;
                ProductNumber = product.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);

                CreateDetailItems();

                await UpdatePricing();
                await UpdateInventory();
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
                DisplayDataErrorPopup();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void CreateDetailItems()
        {
            var items = new MvxObservableCollection<object>();

            generalInfoViewModel = Mvx.IoCProvider.IoCConstruct<ProductDetailsGeneralInfoViewModel>();
            generalInfoViewModel.Prepare(product);
            generalInfoViewModel.ProductId = product.Id;
            generalInfoViewModel.ProductName = product.ShortDescription;
            generalInfoViewModel.OriginalPartNumberValue = ProductNumber;
            generalInfoViewModel.Thumbnails = MakeThumbnails(product.ProductImages, product.SmallImagePath, product.MediumImagePath, product.LargeImagePath);
            generalInfoViewModel.HasMultipleImages = generalInfoViewModel.ImageCount > 1;
            items.Add(generalInfoViewModel);

            priceViewModel = Mvx.IoCProvider.IoCConstruct<ProductDetailPriceViewModel>();
            priceViewModel.ProductPricingEnabled = productPricingEnabled;
            priceViewModel.ViewQuantityPricingCommand = new MvxCommand(ViewQuantityPricing);
            priceViewModel.ViewInventoryByWarehouseCommand = new MvxAsyncCommand(PresentWarehouseInventory);
            items.Add(priceViewModel);

            styleTraitsViewModel = null;
            selectedStyleValues = new Dictionary<Guid, StyleValue>();
            if (product.IsStyleProductParent && product.StyleTraits?.Count > 0)
            {
                foreach (var styleTrait in product.StyleTraits)
                {
                    selectedStyleValues[styleTrait.StyleTraitId] = null;
                }

                styleTraitsViewModel = new ProductDetailStyleTraitsViewModel
                {
                    StyleTraits = MakeStyleTraitViewModels()
                };
                items.Add(styleTraitsViewModel);
            }

            standardConfigurationViewModel = null;
            var sections = product.IsConfigured ? product.ConfigurationDto?.Sections : null;
            if (sections?.Count > 0)
            {
                if (product.IsFixedConfiguration)
                {
                    // A fixed configuration is shown as read-only sections, one row each.
                    foreach (var section in sections)
                    {
                        items.Add(new ProductDetailFixedConfigurationViewModel
                        {
                            SectionName = section.SectionName,
                            Options = new MvxObservableCollection<ConfigSectionOptionDto>(section.Options ?? new List<ConfigSectionOptionDto>())
                        });
                    }
                }
                else
                {
                    // Options flagged as selected by the server start out chosen.
                    standardConfigurationViewModel = new ProductDetailStandardConfigurationViewModel
                    {
                        Sections = new MvxObservableCollection<ProductDetailStandardConfigurationSectionViewModel>(sections.Select(s => new ProductDetailStandardConfigurationSectionViewModel
                        {
                            SectionName = s.SectionName,
                            Options = new MvxObservableCollection<ConfigSectionOptionDto>(s.Options ?? new List<ConfigSectionOptionDto>()),
                            SelectedOption = s.Options?.FirstOrDefault(o => o.Selected)
                        }))
                    };
                    items.Add(standardConfigurationViewModel);
                }
            }

            addToCartViewModel = new ProductDetailAddToCartViewModel
            {
                QuantityText = "1",
                AddToCartCommand = new MvxAsyncCommand(AddToCart),
                // The section gets extra space when style or configuration rows sit above it.
                ShouldAddTopPadding = styleTraitsViewModel != null || sections?.Count > 0
            };
            var unitOfMeasures = product.ProductUnitOfMeasures ?? new List<ProductUnitOfMeasure>();
            addToCartViewModel.ProductUnitOfMeasures = new MvxObservableCollection<ProductUnitOfMeasure>(unitOfMeasures);
            addToCartViewModel.SelectedUnitOfMeasure = FindDefaultUnitOfMeasure(unitOfMeasures);
            addToCartViewModel.IsUnitOfMeasuresVisible = unitOfMeasures.Count > 1;
            addToCartViewModel.QuantityTextChanged += QuantityTextChangedHandler;
            UpdateAddToCartState();
            items.Add(addToCartViewModel);

            addToListButtonViewModel = new DefaultButtonViewModel
            {
                ButtonText = LocalizationConstants.Keyword.AddToList.Localized(),
                ButtonCommand = new MvxAsyncCommand(AddToList),
                IsEnabled = true
            };
            items.Add(addToListButtonViewModel);

            if (!string.IsNullOrWhiteSpace(product.HtmlContent))
            {
                items.Add(new ProductDetailDescriptionViewModel
                {
                    HtmlContent = product.HtmlContent
                });
            }

            if (product.AttributeTypes?.Count > 0)
            {
                var attributesViewModel = Mvx.IoCProvider.IoCConstruct<ProductDetailAttributesViewModel>();
                attributesViewModel.Prepare(product.AttributeTypes);
                items.Add(attributesViewModel);
            }

            if (product.Specifications != null)
            {
                foreach (var specification in product.Specifications.OrderBy(s => s.SortOrder))
                {
                    items.Add(new ProductDetailItemViewModel
                    {
                        Id = specification.Id,
                        Title = specification.NameDisplay,
                        HtmlContent = specification.HtmlContent,
                        Position = specification.SortOrder
                    });
                }
            }

            if (product.Documents?.Count > 0)
            {
                var documentsViewModel = Mvx.IoCProvider.IoCConstruct<ProductDetailDocumentsViewModel>();
                documentsViewModel.Title = LocalizationConstants.Keyword.Documents.Localized();
                documentsViewModel.Documents = new MvxObservableCollection<Document>(product.Documents);
                items.Add(documentsViewModel);
            }

            recommendedProductsViewModel = null;
            if (product.CrossSells?.Count > 0)
            {
                foreach (var crossSell in product.CrossSells)
                {
                    crossSell.SmallImagePath = crossSell.SmallImagePath.MakeImageUrl();
                    crossSell.LargeImagePath = crossSell.LargeImagePath.MakeImageUrl();
                }

                recommendedProductsViewModel = Mvx.IoCProvider.IoCConstruct<ProductSelectionViewModel>();
                recommendedProductsViewModel.Title = LocalizationConstants.Keyword.RecommendedProducts.Localized();
                recommendedProductsViewModel.Products = new MvxObservableCollection<ProductListItemViewModel>(product.CrossSells.Select(p => new ProductListItemViewModel(p, appConfigurationService)
                {
                    ProductPricingEnabled = productPricingEnabled
                }));
                recommendedProductsViewModel.IsLoading = false;
                recommendedProductsViewModel.LoadRealTimePricingIfNeeded();
                items.Add(recommendedProductsViewModel);
            }

            DetailItems = items;
        }

        /// <summary>
        /// Images are sorted and their paths made absolute. A product without an image list gets
        /// one image built from its own paths.
        /// </summary>
        private static MvxObservableCollection<ProductImage> MakeThumbnails(IList<ProductImage> productImages, string smallImagePath, string mediumImagePath, string largeImagePath)
        {
            if (productImages?.Count > 0)
            {
                return new MvxObservableCollection<ProductImage>(productImages.OrderBy(o => o.SortOrder).Select(s =>
                {
                    s.SmallImagePath = s.SmallImagePath.MakeImageUrl(true);
                    s.MediumImagePath = s.MediumImagePath.MakeImageUrl(true);
                    s.LargeImagePath = s.LargeImagePath.MakeImageUrl(true);
                    return s;
                }));
            }

            return new MvxObservableCollection<ProductImage>
            {
                new ProductImage
                {
                    SmallImagePath = smallImagePath.MakeImageUrl(true),
                    MediumImagePath = mediumImagePath.MakeImageUrl(true),
                    LargeImagePath = largeImagePath.MakeImageUrl(true)
                }
            };
        }

        /// <summary>
        /// The product's selected unit wins, then its base unit, then the first unit listed.
        /// </summary>
        private ProductUnitOfMeasure FindDefaultUnitOfMeasure(IList<ProductUnitOfMeasure> unitOfMeasures)
        {
            var defaultUnitOfMeasure = product.SelectedUnitOfMeasure ?? product.UnitOfMeasure;

            return unitOfMeasures.FirstOrDefault(u => string.Equals(u.UnitOfMeasure, defaultUnitOfMeasure, StringComparison.OrdinalIgnoreCase))
                ?? unitOfMeasures.FirstOrDefault();
        }

        #endregion

        #region Pricing and inventory

        /// <summary>
        /// Prices the product (or chosen variant) for the typed quantity and chosen unit. A style
        /// parent without a chosen variant shows its own price, hidden when the configuration asks
        /// for it. With pricing disabled the price row shows its sign-in text.
        /// </summary>
        private async Task UpdatePricing()
        {
            if (priceViewModel == null || addToCartViewModel == null)
            {
                return;
            }

            priceViewModel.ProductPricingEnabled = productPricingEnabled;

            if (!productPricingEnabled)
            {
                priceViewModel.Pricing = null;
                priceViewModel.ViewQuantityPricingButtonShown = false;
                addToCartViewModel.SubtotalValueText = string.Empty;
                return;
            }

            if (product.QuoteRequired)
            {
                priceViewModel.Pricing = product.Pricing;
                priceViewModel.PriceValueText = LocalizationConstants.Keyword.RequiresQuote.Localized();
                priceViewModel.ViewQuantityPricingButtonShown = false;
                addToCartViewModel.SubtotalValueText = LocalizationConstants.Keyword.RequiresQuote.Localized();
                return;
            }

            if (product.IsStyleProductParent && styledProduct == null)
            {
                priceViewModel.Pricing = product.Pricing;
                if (appConfigurationService.CustomHidePricingForVariantParentProducts)
                {
                    priceViewModel.PriceValueText = string.Empty;
                    priceViewModel.DiscountMessage = string.Empty;
                }

                ProductPricing = product.Pricing;
                priceViewModel.ViewQuantityPricingButtonShown = false;
                addToCartViewModel.SubtotalValueText = string.Empty;
                return;
            }

            try
            {
                priceViewModel.IsLoadingPrice = true;
                addToCartViewModel.IsLoadingPrice = true;

                var productId = CurrentProductId;
                var result = await productService.GetProductRealTimePrices(new List<ProductPriceQueryParameter>
                {
                    new ProductPriceQueryParameter
                    {
                        ProductId = productId,
                        QtyOrdered = GetQuantity(),
                        UnitOfMeasure = addToCartViewModel.SelectedUnitOfMeasure?.UnitOfMeasure ?? product.UnitOfMeasure
                    }
                });

                // A missing price leaves the row with the price load failure text.
                var pricing = result?.RealTimePricingResults?.FirstOrDefault(p => p.ProductId.Equals(productId));
                priceViewModel.Pricing = pricing;
                ProductPricing = pricing;
                priceViewModel.ViewQuantityPricingButtonShown = pricing?.UnitListBreakPrices != null && pricing.UnitListBreakPrices.Count > 1;
                addToCartViewModel.SubtotalValueText = pricing.GetSubtotalValue();
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                priceViewModel.IsLoadingPrice = false;
                addToCartViewModel.IsLoadingPrice = false;
            }
        }

        /// <summary>
        /// Availability shows only for products that are not open configurations and, for a style
        /// parent, only once a variant is chosen. Live inventory is asked for when the site's
        /// real-time support includes inventory.
        /// </summary>
        private async Task UpdateInventory()
        {
            if (priceViewModel == null)
            {
                return;
            }

            var variantPending = product.IsStyleProductParent && styledProduct == null;
            var showAvailability = (productSettings?.ShowInventoryAvailability ?? false)
                && !variantPending
                && (!product.IsConfigured || product.IsFixedConfiguration);

            priceViewModel.ShowInventoryAvailability = showAvailability;
            priceViewModel.ViewInventoryByWarehouseShown = showAvailability
                && product.TrackInventory
                && Jalnotec.Commerce.Core.Helpers.Utils.IsInventoryPerWarehouseButtonShownAsync(productSettings, true);

            if (!showAvailability)
            {
                return;
            }

            if (UsesRealTimeInventory)
            {
                await LoadRealTimeInventory();
            }

            UpdateAvailability();
        }

        private bool UsesRealTimeInventory =>
            realTimeSupport == RealTimeSupport.RealTimeInventory ||
            realTimeSupport == RealTimeSupport.RealTimePricingAndInventory ||
            realTimeSupport == RealTimeSupport.RealTimePricingWithInventoryIncluded;

        /// <summary>
        /// Fills each unit's availability from the live inventory of the current product. A unit
        /// with no entry is marked unavailable, and a failed request marks every unit as "unable
        /// to retrieve".
        /// </summary>
        private async Task LoadRealTimeInventory()
        {
            try
            {
                priceViewModel.IsLoadingInventory = true;

                var productId = CurrentProductId;
                var response = await productService.GetProductRealTimeInventory(new RealTimeInventoryParameters
                {
                    ProductIds = new List<Guid> { productId }
                });

                var inventory = response?.RealTimeInventoryResults?.FirstOrDefault(o => o.ProductId.Equals(productId));
                foreach (var unitOfMeasure in addToCartViewModel.ProductUnitOfMeasures)
                {
                    if (inventory != null)
                    {
                        unitOfMeasure.Availability = inventory.InventoryAvailabilityDtos?.FirstOrDefault(i => i.UnitOfMeasure == unitOfMeasure.UnitOfMeasure)?.Availability
                            ?? new AvailabilityDto { MessageType = AvailabilityMessageType.Unavailable };
                    }
                    else
                    {
                        unitOfMeasure.Availability = new AvailabilityDto { MessageType = AvailabilityMessageType.Unavailable, Message = LocalizationConstants.Keyword.UnableToRetrieveInventory.Localized() };
                    }
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                priceViewModel.IsLoadingInventory = false;
            }
        }

        /// <summary>
        /// The chosen unit's availability wins; without one, the variant's and then the product's
        /// own availability is shown.
        /// </summary>
        private void UpdateAvailability()
        {
            priceViewModel.Availability = addToCartViewModel?.SelectedUnitOfMeasure?.Availability
                ?? styledProduct?.Availability
                ?? product.Availability;
        }

        private decimal GetQuantity()
        {
            return decimal.TryParse(addToCartViewModel?.QuantityText, out var quantity) && quantity > 0 ? quantity : 1;
        }

        private async void QuantityTextChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            await UpdatePricing();
        }

        private void ViewQuantityPricing()
        {
            // Every request raises the flag again, so the panel can be opened more than once.
            ShouldPresentQuantityPricing = true;
        }

        private async Task PresentWarehouseInventory()
        {
            await ProductWarehouseInventoryViewModel.PresentWarehouseInventory(new WarehouseInventoryViewParameters
            {
                Id = CurrentProductId,
                ProductNumber = ProductNumber,
                UnitOfMeasure = addToCartViewModel?.SelectedUnitOfMeasure?.UnitOfMeasure ?? product?.UnitOfMeasure
            });
        }

        #endregion

        #region Shopper choices

        /// <summary>
        /// Called by the view when a style value is tapped. Tapping the value already chosen for a
        /// trait clears it; unavailable values are ignored. Once every trait has a value, the
        /// matching variant becomes the product that is priced and added.
        /// </summary>
        public async Task SelectStyleTraitValue(StyleValue styleValue)
        {
            if (styleValue == null || product?.StyledProducts == null || !selectedStyleValues.ContainsKey(styleValue.StyleTraitId))
            {
                return;
            }

            if (!IsStyleValueAvailable(styleValue))
            {
                return;
            }

            var currentValue = selectedStyleValues[styleValue.StyleTraitId];
            selectedStyleValues[styleValue.StyleTraitId] = currentValue != null && currentValue.StyleTraitValueId.Equals(styleValue.StyleTraitValueId)
                ? null
                : styleValue;

            styledProduct = selectedStyleValues.Values.All(v => v != null)
                ? product.StyledProducts.FirstOrDefault(p => p.StyleValues != null && p.StyleValues.All(v => selectedStyleValues.Values.Any(s => s.StyleTraitValueId.Equals(v.StyleTraitValueId))))
                : null;

            UpdateStyleTraitViewModels();
            UpdateVariantInformation();
            UpdateAddToCartState();

            await UpdatePricing();
            await UpdateInventory();
        }

        /// <summary>
        /// Called by the view after it set the section's selected option; the option is applied
        /// again here so the view model does not depend on the view having done it.
        /// </summary>
        public void SelectConfigurationOption(ConfigSectionOptionDto option)
        {
            if (option == null || standardConfigurationViewModel?.Sections == null)
            {
                return;
            }

            var section = standardConfigurationViewModel.Sections.FirstOrDefault(s => s.Options != null && s.Options.Contains(option));
            if (section != null)
            {
                section.SelectedOption = option;
            }

            UpdateAddToCartState();
        }

        /// <summary>
        /// Called by the view when a unit is picked; the price and availability follow the unit.
        /// </summary>
        public async Task SelectUnitOfMeasure(ProductUnitOfMeasure unitOfMeasure)
        {
            if (unitOfMeasure == null || addToCartViewModel == null)
            {
                return;
            }

            addToCartViewModel.SelectedUnitOfMeasure = unitOfMeasure;

            await UpdatePricing();
            if (priceViewModel?.ShowInventoryAvailability == true)
            {
                UpdateAvailability();
            }
        }

        /// <summary>
        /// A value stays available when some variant carries it together with every value chosen
        /// in the other traits. Example: with Color=Red chosen, Size=L is available only if a
        /// variant has both Red and L.
        /// </summary>
        private bool IsStyleValueAvailable(StyleValue styleValue)
        {
            var otherSelections = selectedStyleValues.Values
                .Where(v => v != null && !v.StyleTraitId.Equals(styleValue.StyleTraitId))
                .ToList();

            return product.StyledProducts.Any(p => p.StyleValues != null
                && p.StyleValues.Any(v => v.StyleTraitValueId.Equals(styleValue.StyleTraitValueId))
                && otherSelections.All(s => p.StyleValues.Any(v => v.StyleTraitValueId.Equals(s.StyleTraitValueId))));
        }

        private MvxObservableCollection<ProductDetailStyleTraitViewModel> MakeStyleTraitViewModels()
        {
            var selectStyleValueCommand = new MvxCommand<ProductDetailStyleValueViewModel>(async v => await SelectStyleTraitValue(v?.StyleValue));

            return new MvxObservableCollection<ProductDetailStyleTraitViewModel>(product.StyleTraits.Select(styleTrait => new ProductDetailStyleTraitViewModel
            {
                StyleTraitName = styleTrait.NameDisplay,
                StyleValues = new MvxObservableCollection<ProductDetailStyleValueViewModel>((styleTrait.StyleValues ?? new List<StyleValue>()).Select(s => new ProductDetailStyleValueViewModel
                {
                    StyleValue = s,
                    DisplayName = s.ValueDisplay,
                    IsAvailable = IsStyleValueAvailable(s),
                    IsSelected = false
                })),
                SelectStyleValueCommand = selectStyleValueCommand
            }));
        }

        /// <summary>
        /// Keeps each value's availability and selection, and each trait's selected value, in step
        /// with the current choices.
        /// </summary>
        private void UpdateStyleTraitViewModels()
        {
            if (styleTraitsViewModel?.StyleTraits == null)
            {
                return;
            }

            foreach (var styleTraitViewModel in styleTraitsViewModel.StyleTraits)
            {
                ProductDetailStyleValueViewModel selectedValueViewModel = null;
                foreach (var styleValueViewModel in styleTraitViewModel.StyleValues)
                {
                    var value = styleValueViewModel.StyleValue;
                    var selected = selectedStyleValues.TryGetValue(value.StyleTraitId, out var selectedValue)
                        && selectedValue != null
                        && selectedValue.StyleTraitValueId.Equals(value.StyleTraitValueId);

                    styleValueViewModel.IsAvailable = IsStyleValueAvailable(value);
                    styleValueViewModel.IsSelected = selected;
                    if (selected)
                    {
                        selectedValueViewModel = styleValueViewModel;
                    }
                }

                styleTraitViewModel.SelectedStyleValue = selectedValueViewModel;
            }
        }

        /// <summary>
        /// The product number always follows the chosen variant. The name, part number and images
        /// follow it only when the configuration asks for the child's own information.
        /// </summary>
        private void UpdateVariantInformation()
        {
            ProductNumber = styledProduct != null
                ? styledProduct.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber)
                : product.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);

            if (!appConfigurationService.CustomUpdateAdditionalChildVariantInformation || generalInfoViewModel == null)
            {
                return;
            }

            generalInfoViewModel.ProductName = styledProduct?.ShortDescription ?? product.ShortDescription;
            generalInfoViewModel.OriginalPartNumberValue = ProductNumber;
            generalInfoViewModel.Thumbnails = styledProduct != null
                ? MakeThumbnails(null, styledProduct.SmallImagePath, styledProduct.MediumImagePath, styledProduct.LargeImagePath)
                : MakeThumbnails(product.ProductImages, product.SmallImagePath, product.MediumImagePath, product.LargeImagePath);
            generalInfoViewModel.HasMultipleImages = generalInfoViewModel.ImageCount > 1;
            generalInfoViewModel.ProductInformationWasUpdated = true;
        }

        /// <summary>
        /// Without the right to add to cart, the button asks the shopper to sign in. Otherwise it
        /// is enabled once a variant is chosen (for style parents) and every configuration section
        /// has an option.
        /// </summary>
        private void UpdateAddToCartState()
        {
            if (addToCartViewModel == null || product == null)
            {
                return;
            }

            addToCartViewModel.IsAddToCartAllowed = hasCheckout && product.CanAddToCart;
            addToCartViewModel.AddToCartButtonText = addToCartEnabled
                ? LocalizationConstants.Keyword.AddToCart.Localized()
                : LocalizationConstants.Keyword.SignInForAddToCart.Localized();
            addToCartViewModel.AddToCartButtonEnabled = !addToCartEnabled || IsSelectionComplete();
        }

        private bool IsSelectionComplete()
        {
            var variantChosen = !product.IsStyleProductParent || styleTraitsViewModel == null || styledProduct != null;
            var configurationChosen = standardConfigurationViewModel?.Sections == null
                || standardConfigurationViewModel.Sections.All(s => s.SelectedOption != null);

            return variantChosen && configurationChosen;
        }

        private List<SectionOptionDto> GetSelectedSectionOptions()
        {
            if (standardConfigurationViewModel?.Sections == null)
            {
                return new List<SectionOptionDto>();
            }

            return standardConfigurationViewModel.Sections
                .Where(s => s.SelectedOption != null)
                .Select(s => new SectionOptionDto
                {
                    SectionOptionId = s.SelectedOption.SectionOptionId,
                    SectionName = s.SectionName,
                    Description = s.SelectedOption.Description
                })
                .ToList();
        }

        #endregion

        #region Add to cart and list

        /// <summary>
        /// Shoppers who may not add to cart are asked to sign in first. Otherwise the current
        /// product is added in the typed quantity and chosen unit, and a toast tells the outcome;
        /// a quantity changed by the server's rules is reported before the toast.
        /// </summary>
        private async Task AddToCart()
        {
            if (!addToCartEnabled)
            {
                await DisplayNotSignedInAlert(LocalizationConstants.Keyword.SignInForAddToCart.Localized(), TabIndex.Shop, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, true);
                return;
            }

            if (!decimal.TryParse(addToCartViewModel?.QuantityText, out var quantity) || quantity <= 0)
            {
                platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.QuantityIsRequired.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            if (!IsSelectionComplete())
            {
                return;
            }

            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventAddToCart, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, ProductNumber));

            addToCartViewModel.AddToCartButtonEnabled = false;
            try
            {
                var cartLine = await cartLineService.AddCartLine(new AddCartLine
                {
                    ProductId = CurrentProductId,
                    QtyOrdered = quantity,
                    UnitOfMeasure = addToCartViewModel.SelectedUnitOfMeasure?.UnitOfMeasure ?? product.UnitOfMeasure,
                    SectionOptions = GetSelectedSectionOptions()
                });

                if (cartLine != null)
                {
                    cartService.IsCartEmpty = false;

                    if (cartLine.IsQtyAdjusted)
                    {
                        var qtyAdjustedMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartQuantityAdjusted, SiteMessageConstants.DefaultValueAddToCartQuantityAdjusted);
                        await platformService.DisplayAlertAsync(string.Empty, qtyAdjustedMessage, LocalizationConstants.Keyword.OK.Localized());
                    }
                }

                // The site message key and its fallback text are both chosen from the same success
                // check.
                var toastKey = cartLine != null ? SiteMessageConstants.NameAddToCartSuccess : SiteMessageConstants.NameAddToCartFail;
                var toastDefaultValue = cartLine != null ? SiteMessageConstants.DefaultValueAddToCartSuccess : SiteMessageConstants.DefaultValueAddToCartFail;
                var toastMessage = await websiteService.GetSiteMessage(toastKey, toastDefaultValue);

                platformService.DisplayToast(toastMessage, 3);
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
                DisplayDataErrorPopup();
            }
            finally
            {
                UpdateAddToCartState();
            }
        }

        /// <summary>
        /// Lists need a signed-in shopper. The current product goes to a list in the typed quantity
        /// and chosen unit, through the shared add-to-list flow.
        /// </summary>
        private async Task AddToList()
        {
            if (product == null)
            {
                return;
            }

            if (!await authenticationService.IsAuthenticatedAsync())
            {
                await DisplayNotSignedInAlert(LocalizationConstants.Keyword.PleaseSignInBeforeAddingToList.Localized(), TabIndex.Shop, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, true);
                return;
            }

            if (product.IsStyleProductParent && styledProduct == null)
            {
                return;
            }

            var wishListAddToCartCollection = new WishListAddToCartCollection
            {
                WishListLines = new List<AddCartLine>
                {
                    new AddCartLine
                    {
                        ProductId = CurrentProductId,
                        QtyOrdered = GetQuantity(),
                        UnitOfMeasure = addToCartViewModel?.SelectedUnitOfMeasure?.UnitOfMeasure ?? product.UnitOfMeasure
                    }
                }
            };

            await WishListAddToHelper.SetupAddToListPresentation(
                wishListAddToCartCollection,
                settingsService,
                navigationService,
                wishListService,
                platformService,
                websiteService);
        }

        #endregion
    }
}
