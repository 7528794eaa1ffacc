/*
 * Two MvvmCross view models for quick ordering. ProductVariantPickerViewModel takes a product,
 * fetches it again with its styled products, and lets the user pick one style value per trait. It
 * keeps a per-trait map of selected values and a per-trait map of values that still lead to some
 * styled product, and recomputes both after every tap. It then rebuilds the header/sections/footer
 * data source. It closes with the matched styled product, or with null on cancel.
 * QuickOrderViewModel configures a scanner view model for quick-order mode, with a storage key per
 * host and user, localized titles and its own overflow menu.
 */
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
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.QuickOrder
{
    /// <summary>
    /// Navigated to with a Product and closed with a StyledProduct result. Prepare must run before
    /// Initialize because ReloadData reads the stored product's Id.
    /// </summary>
    public class ProductVariantPickerViewModel : ViewModelBase<Product, StyledProduct>
    {
        private IProductService productService;
        private Product parentProduct;
        private StyledProduct styledProduct;

        /// <summary>
        /// Holds one key per style trait of the loaded product, and a null value means nothing is
        /// chosen for that trait yet. The keys are created once per load, so indexing by a trait id
        /// of this product never misses.
        /// </summary>
        private Dictionary<Guid, StyleValue> selectedStyleValues;
        /// <summary>
        /// For each trait, lists the values that, combined with the current selections on the other
        /// traits, still match at least one styled product. ResetAvailabilityStyleTraitsValues
        /// recomputes it after every selection.
        /// </summary>
        private Dictionary<Guid, List<StyleValue>> availableStyleValues;

        private ProductVariantPickerListViewGroupViewModel dataSource;
        private MvxCommand<ProductDetailStyleValueViewModel> selectStyleValueCommand;

        public ProductVariantPickerListViewGroupViewModel DataSource
        {
            get => this.dataSource;
            set
            {
                this.dataSource = value;
                RaisePropertyChanged(() => this.DataSource);
            }
        }

        /// <summary>
        /// Wraps SelectStyleValue. The same command instance is handed to every trait view model
        /// built in GetStyleTraitsViewModels.
        /// </summary>
        public MvxCommand<ProductDetailStyleValueViewModel> SelectStyleValueCommand => this.selectStyleValueCommand ?? new MvxCommand<ProductDetailStyleValueViewModel>(this.SelectStyleValue);

        public ProductVariantPickerViewModel(
            IProductService productService,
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
            ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.productService = productService;
        }

        public override void Prepare(Product parameter)
        {
            this.parentProduct = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            await ReloadData();
        }

        private async Task ReloadData()
        {
            IsLoading = true;

            // Expanding "styledproducts" fills StyledProducts, which both the variant matching and
            // the availability filtering read.
            var productQueryParameters = new ProductQueryParameters { Expand = "styledproducts" };
            var productResult = await this.productService.GetProduct(this.parentProduct.Id, productQueryParameters);
            if (productResult?.Product != null)
            {
                // The navigation parameter is replaced by the server copy, so style traits and
                // styled products come from the fetched product.
                this.parentProduct = productResult.Product;

                // The dictionaries must exist before CreateDataSource, because
                // GetStyleTraitsViewModels indexes both of them by trait id.
                CreateAvailableAndSelectedStyleValues();
                CreateDataSource();

                IsLoading = false;
            }
            else
            {
                IsLoading = false;
                // Reached when the call returns null or returns no product. Retry runs ReloadData
                // again and Cancel closes with a null result. Any other action leaves the screen
                // open with loading turned off.
                var responseAction = await this.platformService.DisplayAlertAsync(
                    LocalizationConstants.Keyword.Error.Localized(),
                    LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(),
                    LocalizationConstants.Keyword.Retry.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());
                if (responseAction == AlertAction.Ok)
                {
                    ReloadData();
                }
                else if (responseAction == AlertAction.Cancel)
                {
                    await navigationService.Close(this, null);
                }
            }
        }

        private void SelectStyleValue(ProductDetailStyleValueViewModel selectedStyleValueViewModel)
        {
            // Values marked unavailable are ignored, so tapping them changes neither the selection
            // nor the view.
            if (!selectedStyleValueViewModel.IsAvailable)
            {
                return;
            }

            var selectedStyleValue = selectedStyleValueViewModel.StyleValue;

            // Tapping acts as a toggle. If Color is Red, tapping Red clears Color to null, while
            // tapping Blue replaces Red with Blue.
            if (this.selectedStyleValues[selectedStyleValue.StyleTraitId] != null &&
                this.selectedStyleValues[selectedStyleValue.StyleTraitId].StyleTraitValueId == selectedStyleValue.StyleTraitValueId)
            {
                this.selectedStyleValues[selectedStyleValue.StyleTraitId] = null;
            }
            else
            {
                this.selectedStyleValues[selectedStyleValue.StyleTraitId] = selectedStyleValue;
            }

            var styledProducts = this.parentProduct.StyledProducts;

            // A variant is looked for only once every trait has a value. The first styled product
            // whose every style value is among the selections wins. With Red and Large chosen,
            // {Red, Large} matches and {Red, Small} does not. If none matches, styledProduct stays
            // null and the Done button is disabled.
            if (IsProductStyleSelectionCompleted())
            {
                this.styledProduct = styledProducts
                    .Where(o => o.StyleValues.All(v => this.selectedStyleValues.Values.Any(s => s.StyleTraitValueId.Equals(v.StyleTraitValueId))))
                    .ToList()
                    .FirstOrDefault();
            }
            else
            {
                this.styledProduct = null;
            }

            // Availability is recomputed first because both data-source steps read
            // availableStyleValues. The existing group is then updated in place before
            // CreateDataSource replaces it with a new one.
            ResetAvailabilityStyleTraitsValues();
            UpdateDataSourceBasedOnStyleSelection();
            CreateDataSource();
        }

        private void CreateAvailableAndSelectedStyleValues()
        {
            // Both maps are rebuilt from scratch, so a reload clears any earlier selection. Each
            // list is a new List, so later RemoveAll calls never shrink the product's own
            // StyleValues collections.
            this.availableStyleValues = new Dictionary<Guid, List<StyleValue>>();

            foreach (var styleTrait in this.parentProduct.StyleTraits)
            {
                this.availableStyleValues[styleTrait.StyleTraitId] = new List<StyleValue>(styleTrait.StyleValues);
            }

            this.selectedStyleValues = new Dictionary<Guid, StyleValue>();

            foreach (var styleTrait in this.parentProduct.StyleTraits)
            {
                // Add throws if two traits share an id, so trait ids are expected to be unique.
                this.selectedStyleValues.Add(styleTrait.StyleTraitId, null);
            }
        }

        /// <summary>
        /// Builds a fresh group and assigns it through DataSource so property-change notification
        /// fires. The header shows the matched variant's description, number and image, or the
        /// parent's when nothing is matched. With no parent product, an empty group is assigned.
        /// </summary>
        private void CreateDataSource()
        {
            var sectionViewModel = new ProductVariantPickerListViewGroupViewModel();

            if (this.parentProduct != null)
            {
                var headerViewModel = new ProductVariantPickerHeaderViewModel
                {
                    Title = this.styledProduct == null ? this.parentProduct.ShortDescription : this.styledProduct.ShortDescription,
                    SubTitle = this.styledProduct == null ? this.parentProduct.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber) : this.styledProduct.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber),
                    ProductImagePath = (this.styledProduct != null ? this.styledProduct.SmallImagePath : this.parentProduct.SmallImagePath).MakeImageUrl(true),
                    CancelButtonCommand = new MvxAsyncCommand(this.Dismiss)
                };

                sectionViewModel.HeaderViewModel = headerViewModel;

                var productDetailStyleTraitListViewModels = GetStyleTraitsViewModels();

                sectionViewModel.SectionViewModels = productDetailStyleTraitListViewModels;

                // Done is enabled only when a styled product is matched. Its command returns that
                // variant to the caller.
                var footerViewModel = new ProductVariantPickerFooterViewModel
                {
                    DoneButtonText = LocalizationConstants.Keyword.AddToQuickOrder.Localized(),
                    DoneCommand = new MvxAsyncCommand(this.AddStyledProductToQuickOrder),
                    IsButtonEnabled = this.styledProduct != null
                };

                sectionViewModel.FooterViewModel = footerViewModel;
            }

            this.DataSource = sectionViewModel;
        }

        /// <summary>
        /// Applies the same header, section and footer values as CreateDataSource, but to the group
        /// already bound. It expects dataSource to exist, which it does after a successful load.
        /// </summary>
        private void UpdateDataSourceBasedOnStyleSelection()
        {
            this.dataSource.HeaderViewModel.Title = this.styledProduct == null ? this.parentProduct.ShortDescription : this.styledProduct.ShortDescription;
            this.dataSource.HeaderViewModel.SubTitle = this.styledProduct == null ? this.parentProduct.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber) : this.styledProduct.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber);
            this.dataSource.HeaderViewModel.ProductImagePath = (this.styledProduct != null ? this.styledProduct.SmallImagePath : this.parentProduct.SmallImagePath).MakeImageUrl(true);

            var productDetailStyleTraitListViewModels = GetStyleTraitsViewModels();

            this.dataSource.SectionViewModels = productDetailStyleTraitListViewModels;
            this.dataSource.FooterViewModel.IsButtonEnabled = this.styledProduct != null;
        }

        private async Task AddStyledProductToQuickOrder()
        {
            // Closing with a result happens only for a matched variant. Otherwise Done does
            // nothing.
            if (this.styledProduct != null)
            {
                await navigationService.Close(this, this.styledProduct);
            }
        }

        private async Task Dismiss()
        {
            // A null result tells the caller that no variant was chosen.
            await navigationService.Close(this, null);
        }

        /// <summary>
        /// Produces one trait entry per parent style trait, each listing all of its values. Values
        /// missing from availableStyleValues stay in the list with an "N/A - " prefix and
        /// IsAvailable false. SelectedStyleValue points at the entry equal to that trait's current
        /// selection, or is null.
        /// </summary>
        private MvxObservableCollection<ProductDetailStyleTraitViewModel> GetStyleTraitsViewModels()
        {
            var productDetailStyleTraitListViewModels = new MvxObservableCollection<ProductDetailStyleTraitViewModel>(this.parentProduct.StyleTraits
                .Select(o =>
                {
                    var productDetailStyleValueListViewModel = new MvxObservableCollection<ProductDetailStyleValueViewModel>();
                    productDetailStyleValueListViewModel
                        .AddRange(o.StyleValues.Select(s => new ProductDetailStyleValueViewModel
                        {
                            StyleValue = s,
                            DisplayName = (this.availableStyleValues[s.StyleTraitId].Any(x => x.StyleTraitValueId.Equals(s.StyleTraitValueId))) ? s.ValueDisplay : "N/A - " + s.ValueDisplay,
                            IsAvailable = this.availableStyleValues[s.StyleTraitId].Any(x => x.StyleTraitValueId.Equals(s.StyleTraitValueId)),
                            IsSelected = this.selectedStyleValues[s.StyleTraitId] != null && this.selectedStyleValues[s.StyleTraitId].StyleTraitValueId.Equals(s.StyleTraitValueId)
                        }));

                    var productDetailStyleTraitListViewModel = new ProductDetailStyleTraitViewModel
                    {
                        StyleTraitName = o.NameDisplay,
                        StyleValues = productDetailStyleValueListViewModel,
                        SelectedStyleValue = this.selectedStyleValues[o.StyleTraitId] != null ? productDetailStyleValueListViewModel.Where(x => this.selectedStyleValues[o.StyleTraitId].StyleTraitValueId.Equals(x.StyleValue.StyleTraitValueId)).First() : null,
                        SelectStyleValueCommand = this.SelectStyleValueCommand
                    };

                    return productDetailStyleTraitListViewModel;
                })
                .ToList());

            return productDetailStyleTraitListViewModels;
        }

        private bool IsProductStyleSelectionCompleted()
        {
            // True when every trait has a value. A product with no traits counts as complete,
            // because All over no keys returns true.
            return this.selectedStyleValues.Keys
                .All(k => this.selectedStyleValues[k] != null);
        }

        /// <summary>
        /// Starts each trait from its full value list. For each selected trait, every other trait T
        /// is then filtered. A value v of T survives only if some styled product containing v also
        /// contains every selected value outside T. Example: with Red chosen for Color, Size Small
        /// stays only if some variant holds both Small and Red. A trait with no selection of its
        /// own is still filtered by the others.
        /// </summary>
        private void ResetAvailabilityStyleTraitsValues()
        {
            foreach (var styleTrait in this.parentProduct.StyleTraits)
            {
                this.availableStyleValues[styleTrait.StyleTraitId] = new List<StyleValue>(styleTrait.StyleValues);
            }

            foreach (var styleTraitId in this.selectedStyleValues.Keys)
            {
                var selectedStyleValue = this.selectedStyleValues[styleTraitId];

                if (selectedStyleValue != null)
                {
                    foreach (var styledTraitIdToCheck in this.selectedStyleValues.Keys)
                    {
                        if (!styledTraitIdToCheck.Equals(selectedStyleValue.StyleTraitId))
                        {
                            // Iterates over a copy because RemoveAll below changes the
                            // dictionary's list during the loop.
                            var availableList = new List<StyleValue>(this.availableStyleValues[styledTraitIdToCheck]);

                            foreach (var styleValue in availableList)
                            {
                                var productsListFilteredBySelectedValues = this.parentProduct.StyledProducts
                                    .Where(o => o.StyleValues.Any(s => s.StyleTraitValueId.Equals(styleValue.StyleTraitValueId)))
                                    .ToList();

                                // Leaves out T's own selection, so a choice on T never hides the
                                // other values of T.
                                var currentlySelectedStyleValues = this.selectedStyleValues.Values
                                    .Where(v => v != null && !v.StyleTraitId.Equals(styledTraitIdToCheck))
                                    .ToList();

                                if (!productsListFilteredBySelectedValues.Any(p => currentlySelectedStyleValues.All(s => p.StyleValues.Any(v => v.StyleTraitValueId.Equals(s.StyleTraitValueId)))))
                                {
                                    this.availableStyleValues[styledTraitIdToCheck].RemoveAll(v => v.StyleTraitValueId.Equals(styleValue.StyleTraitValueId));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Quick-order variant of the scanner screen, using quick scanning mode and the quick-order
    /// analytics screen name.
    /// </summary>
    public class QuickOrderViewModel : QuickScannerViewModel
    {
        private readonly ISessionService sessionService;

        protected override string ScreenName => AnalyticsConstants.ScreenNameQuickOrder;

        public override ScanningMode ScanningMode => ScanningMode.Quick;

        /// <summary>
        /// Separates stored queues per server host and per user name. With no current session, the
        /// user part is empty, because concatenating null adds nothing.
        /// </summary>
        public override string StorageQueueKey => "quick_order-" + clientService.Host + ":" + this.sessionService.CurrentSession?.UserName;

        public QuickOrderViewModel(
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
            ISessionService sessionService,
            IFlashlightService flashlightService,
            IHapticFeedbackService hapticFeedbackService)
            : base(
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
                autocompleteService,
                productService,
                authenticationService,
                settingsService,
                wishListService,
                cacheService,
                flashlightService,
                hapticFeedbackService)
        {
            this.sessionService = sessionService;
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            // Sets both titles before copying them into the search bar, which may not exist yet
            // when localization reloads.
            this.ProductListTitle = LocalizationConstants.Keyword.QuickOrderContents.Localized();
            this.Title = LocalizationConstants.Keyword.QuickOrder.Localized();

            if (this.SearchBarViewModel != null)
            {
                this.SearchBarViewModel.Title = this.Title;
                this.SearchBarViewModel.ContentTitle = this.ProductListTitle;
            }
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();

            // Replaces all items of the base menu with exactly two entries, keeping the base menu
            // object itself.
            toolMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.AddToList.Localized(),
                    Action = this.AddToList
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.RemoveAllProducts.Localized(),
                    Action = this.RemoveAllProducts
                }
            };

            return toolMenu;
        }
    }
}
