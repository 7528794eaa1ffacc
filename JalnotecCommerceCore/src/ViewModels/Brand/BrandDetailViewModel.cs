/*
 * Builds a brand's page as a grouped list: a header with the brand's own content, followed by
 * three strips for top sellers, categories and product lines. Prepare stores the brand passed in,
 * and Initialize fetches the full brand by its id. LoadBrand creates every section in a loading
 * state, loads the three strips concurrently, and then rebuilds the list without the strips that
 * came back empty. The section view models are kept in fields so ReloadLocalization can relabel
 * them after a language change. Taps on categories, product lines and shop-all buttons open the
 * matching list screens, and the overflow menu can open the brand's external website.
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
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    /// <summary>
    /// A brand's page: logo, description and featured image, then its top sellers, its categories
    /// and its product lines, each with a button to see all of them. Sections that come back empty
    /// are dropped.
    /// </summary>
    public class BrandDetailViewModel : ViewModelBase<Jalnotec.Commerce.API.Models.Brand>
    {
        /// <summary>
        /// How many top sellers the featured strip asks for.
        /// </summary>
        private const int NumberOfTopSellers = 10;

        private readonly IBrandService brandService;
        private readonly IProductService productService;

        /// <summary>
        /// Starts as the brand passed to Prepare and is replaced by the fully loaded brand in
        /// LoadBrand. Every request and navigation below reads its Id or passes it on.
        /// </summary>
        private Jalnotec.Commerce.API.Models.Brand brand;
        private ListViewGroupViewModel dataSource;

        /// <summary>
        /// These four stay null until CreateSections runs, which is why ReloadLocalization checks
        /// each one before relabelling it.
        /// </summary>
        private BrandDetailGeneralInfoViewModel generalInfoViewModel;
        private ProductSelectionViewModel topSellersViewModel;
        private BrandCategorySelectionViewModel categorySelectionViewModel;
        private BrandProductLineSelectionViewModel productLineSelectionViewModel;

        protected override string ScreenName => AnalyticsConstants.ScreenNameBrandDetail;

        /// <summary>
        /// Null until a brand was passed.
        /// </summary>
        protected override string WebsitePath => brand?.DetailPagePath;

        /// <summary>
        /// Shown through the ListViewGroup converter: the general info is the header, and each
        /// strip is a section of its own.
        /// </summary>
        public ListViewGroupViewModel DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        public BrandDetailViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IBrandService brandService,
            IProductService productService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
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
            this.brandService = brandService;
            this.productService = productService;
        }

        /// <summary>
        /// Only stores the brand; Initialize loads the full brand by its id.
        /// </summary>
        public override void Prepare(Jalnotec.Commerce.API.Models.Brand parameter)
        {
            brand = parameter;
            // The title comes from the passed brand, so a name shows before the full brand is
            // fetched.
            Title = parameter?.Name;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Turns on the overflow menu, whose entries come from GetOverflowToolMenu.
            HasOverflowMenu = true;

            await LoadBrand();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // The title follows the brand name rather than a keyword. Each section below is
            // relabelled only if CreateSections has already created it.
            Title = brand?.Name;
            if (generalInfoViewModel != null)
            {
                generalInfoViewModel.ShopAllButtonTitle = LocalizationConstants.Keyword.ShopAllBrandProducts.Localized();
            }

            if (topSellersViewModel != null)
            {
                topSellersViewModel.Title = LocalizationConstants.Keyword.TopSellers.Localized();
            }

            if (categorySelectionViewModel != null)
            {
                categorySelectionViewModel.Title = LocalizationConstants.Keyword.ShopByCategory.Localized();
                categorySelectionViewModel.ShopAllButtonTitle = LocalizationConstants.Keyword.ShopAllBrandCategories.Localized();
            }

            if (productLineSelectionViewModel != null)
            {
                productLineSelectionViewModel.Title = LocalizationConstants.Keyword.ShopProductLines.Localized();
                productLineSelectionViewModel.ShopAllButtonTitle = LocalizationConstants.Keyword.ShopAllBrandProductLines.Localized();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName);
            // The brand id and name are added only when a brand was passed, so a screen opened
            // without one still records a plain view.
            if (brand != null)
            {
                analyticsEvent.WithProperty(AnalyticsConstants.EventPropertyBrandId, brand.Id.ToString());
                analyticsEvent.WithProperty(AnalyticsConstants.EventPropertyBrandName, brand.Name);
            }

            trackingService.TrackEvent(analyticsEvent);
        }

        /// <summary>
        /// Fetches the brand, shows its sections with loading placeholders, then fills the three
        /// strips in parallel. A brand that cannot be loaded shows the brand load failure message.
        /// </summary>
        public async Task LoadBrand()
        {
            try
            {
                RefreshOnlineStatus();
                // Without a brand there is no id to fetch, so nothing loads and no sections are
                // created.
                if (brand == null)
                {
                    return;
                }

                IsLoading = true;

                var loadedBrand = await brandService.GetBrand(brand.Id);
                if (loadedBrand == null)
                {
                    // When the brand comes back null while offline, the offline flag is set
                    // instead of an alert. When online, the store's brand-load-failure message, or
                    // its default, is shown.
                    if (IsOffline)
                    {
                        ShowOfflineMessage = true;
                    }
                    else
                    {
                        var message = await websiteService.GetSiteMessage(SiteMessageConstants.NameBrandLoadFail, SiteMessageConstants.DefaultValueBrandLoadFail);
                        platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), message, LocalizationConstants.Keyword.OK.Localized());
                    }

                    return;
                }

                // The fetched brand replaces the one from Prepare, so the sections and all later
                // navigation use its full content.
                brand = loadedBrand;
                Title = brand.Name;

                CreateSections();
                // The page is shown with its placeholders before the strips load.
                IsLoading = false;

                // The three strips load concurrently, and each clears its own loading flag in a
                // finally block. An exception from any of them reaches the catch below, in which
                // case RemoveEmptySections does not run.
                await Task.WhenAll(LoadTopSellers(), LoadCategories(), LoadProductLines());

                // Runs only after every strip has finished, so the emptiness checks see the final
                // data.
                RemoveEmptySections();
            }
            catch (Exception ex)
            {
                trackingService.TrackException(ex);
            }
            finally
            {
                // Covers the early returns and exceptions. On success, IsLoading was already
                // cleared before the strips loaded.
                IsLoading = false;
            }
        }

        private void CreateSections()
        {
            // The header takes the brand's HTML description and featured image. A missing featured
            // image stays null rather than passing an empty path to MakeImageUrl.
            generalInfoViewModel = new BrandDetailGeneralInfoViewModel
            {
                // The large logo is preferred; the small one is the fallback.
                LogoImagePath = (string.IsNullOrEmpty(brand.LogoLargeImagePath) ? brand.LogoSmallImagePath : brand.LogoLargeImagePath).MakeImageUrl(),
                Description = brand.HtmlContent,
                FeaturedImagePath = string.IsNullOrEmpty(brand.FeaturedImagePath) ? null : brand.FeaturedImagePath.MakeImageUrl(),
                FeaturedText = brand.FeaturedImageAltText,
                ShopAllButtonTitle = LocalizationConstants.Keyword.ShopAllBrandProducts.Localized(),
                ShopAllCommand = new MvxAsyncCommand(ShopAllBrandProducts)
            };

            // Built through the IoC container, unlike the other two strips. Like them, it starts
            // in the loading state.
            topSellersViewModel = Mvx.IoCProvider.IoCConstruct<ProductSelectionViewModel>();
            topSellersViewModel.Title = LocalizationConstants.Keyword.TopSellers.Localized();
            topSellersViewModel.IsLoading = true;

            categorySelectionViewModel = new BrandCategorySelectionViewModel
            {
                Title = LocalizationConstants.Keyword.ShopByCategory.Localized(),
                ShopAllButtonTitle = LocalizationConstants.Keyword.ShopAllBrandCategories.Localized(),
                ShopAllCommand = new MvxAsyncCommand(ShopAllBrandCategories),
                SelectBrandCommand = new MvxAsyncCommand<BrandCategory>(SelectCategory),
                IsLoading = true
            };

            productLineSelectionViewModel = new BrandProductLineSelectionViewModel
            {
                Title = LocalizationConstants.Keyword.ShopProductLines.Localized(),
                ShopAllButtonTitle = LocalizationConstants.Keyword.ShopAllBrandProductLines.Localized(),
                ShopAllCommand = new MvxAsyncCommand(ShopAllBrandProductLines),
                SelectProductLineCommand = new MvxAsyncCommand<BrandProductLine>(SelectProductLine),
                IsLoading = true
            };

            // Each strip gets a one-cell section of its own, so RemoveEmptySections can drop a
            // strip by dropping its section.
            DataSource = new ListViewGroupViewModel
            {
                HeaderViewModel = generalInfoViewModel,
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { topSellersViewModel } },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { categorySelectionViewModel } },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { productLineSelectionViewModel } }
                }
            };
        }

        /// <summary>
        /// Drops the strips that ended up with nothing to show and republishes the data source
        /// once, so the list reloads a single time.
        /// </summary>
        private void RemoveEmptySections()
        {
            // There is nothing to filter if CreateSections never ran, for example when the brand
            // failed to load.
            if (DataSource?.SectionViewModels == null)
            {
                return;
            }

            // A section stays only if none of its cells is empty. Example: 0 top sellers, 5
            // categories and 2 product lines leave 2 of the 3 sections.
            var sections = DataSource.SectionViewModels
                .Where(s => !s.Cells.Any(IsEmptySection))
                .ToList();

            // When nothing was dropped, the counts match and the data source is left as it is, so
            // the list does not reload.
            if (sections.Count != DataSource.SectionViewModels.Count)
            {
                DataSource = new ListViewGroupViewModel
                {
                    HeaderViewModel = generalInfoViewModel,
                    SectionViewModels = new MvxObservableCollection<CellGroupViewModel>(sections)
                };
            }
        }

        /// <summary>
        /// Null and zero-length collections both count as empty. Any other cell type is never
        /// treated as empty, so its section is kept.
        /// </summary>
        private static bool IsEmptySection(object cell)
        {
            switch (cell)
            {
                case ProductSelectionViewModel productSelection:
                    return productSelection.Products == null || productSelection.Products.Count == 0;
                case BrandCategorySelectionViewModel categorySelection:
                    return categorySelection.BrandCategories == null || categorySelection.BrandCategories.Count == 0;
                case BrandProductLineSelectionViewModel productLineSelection:
                    return productLineSelection.BrandProductLines == null || productLineSelection.BrandProductLines.Count == 0;
                default:
                    return false;
            }
        }

        private async Task LoadTopSellers()
        {
            try
            {
                // Asks for at most NumberOfTopSellers top sellers from this brand only, with
                // pricing and brand data expanded.
                var parameters = new ProductsQueryParameters
                {
                    Filter = "topsellers",
                    TopSellersMaxResults = NumberOfTopSellers,
                    BrandIds = new List<Guid?> { brand.Id },
                    MakeBrandUrls = false,
                    Expand = new List<string>
                    {
                        "pricing",
                        "brand"
                    }
                };

                var result = await productService.GetProducts(parameters);
                // A null response becomes an empty list, which later marks this strip as empty.
                var products = result?.Products ?? new List<Product>();

                foreach (var product in products)
                {
                    // Image paths are rewritten in place before the products are wrapped, so every
                    // list item gets full image URLs.
                    product.SmallImagePath = product.SmallImagePath.MakeImageUrl();
                    product.LargeImagePath = product.LargeImagePath.MakeImageUrl();
                }

                // A null pricing setting counts as disabled, and the same value is copied into
                // every item.
                var productPricingEnabled = (await appConfigurationService.ProductPricingEnabled()) ?? false;
                topSellersViewModel.Products = new MvxObservableCollection<ProductListItemViewModel>(products.Select(p => new ProductListItemViewModel(p, appConfigurationService)
                {
                    ProductPricingEnabled = productPricingEnabled
                }));
                // Called after Products is assigned, so real-time pricing covers the items just
                // created.
                topSellersViewModel.LoadRealTimePricingIfNeeded();
            }
            finally
            {
                // Runs whether the request succeeds or throws, so the strip always leaves its
                // loading state.
                topSellersViewModel.IsLoading = false;
            }
        }

        private async Task LoadCategories()
        {
            try
            {
                // A page size of int.MaxValue asks for all of the brand's categories in a single
                // page, since this strip does no paging.
                var result = await brandService.GetBrandCategories(new BrandCategoriesQueryParameter
                {
                    BrandId = brand.Id,
                    MaximumDepth = 2,
                    PageSize = int.MaxValue
                });

                // A null result or a null category list becomes an empty list. Featured image
                // paths are then turned into URLs in place.
                var categories = result?.BrandCategories?.ToList() ?? new List<BrandCategory>();
                foreach (var category in categories)
                {
                    category.FeaturedImagePath = category.FeaturedImagePath.MakeImageUrl();
                }

                categorySelectionViewModel.BrandCategories = new MvxObservableCollection<BrandCategory>(categories);
            }
            finally
            {
                // Cleared in finally, matching the other strips, so a failed request still ends
                // the placeholder.
                categorySelectionViewModel.IsLoading = false;
            }
        }

        private async Task LoadProductLines()
        {
            try
            {
                var result = await brandService.GetBrandProductLines(new ProductLinesQueryParameters
                {
                    BrandId = brand.Id
                });

                // Same null handling as the categories: a missing result or list leaves the strip
                // empty.
                var productLines = result?.ProductLines?.ToList() ?? new List<BrandProductLine>();
                foreach (var productLine in productLines)
                {
                    productLine.FeaturedImagePath = productLine.FeaturedImagePath.MakeImageUrl(true);
                }

                productLineSelectionViewModel.BrandProductLines = new MvxObservableCollection<BrandProductLine>(productLines);
            }
            finally
            {
                productLineSelectionViewModel.IsLoading = false;
            }
        }

        private async Task ShopAllBrandProducts()
        {
            // Opens the product list filtered to this brand. It passes the loaded brand if
            // LoadBrand succeeded, and otherwise the one from Prepare.
            await navigationService.Navigate<ProductListViewModel, ProductListViewModelParameter>(new ProductListViewModelParameter
            {
                ListType = ProductListViewModelParameter.ProductListType.ShopBrandProducts,
                Brand = brand
            });
        }

        private async Task ShopAllBrandCategories()
        {
            await navigationService.Navigate(typeof(BrandCategoryViewModel), new CategoryViewModelParameter
            {
                Brand = brand
            });
        }

        private async Task ShopAllBrandProductLines()
        {
            await navigationService.Navigate(typeof(BrandProductLineViewModel), new ProductLineViewModelParameter
            {
                Brand = brand
            });
        }

        /// <summary>
        /// Like the brand category screen, an extra request decides the destination: the next
        /// category level when subcategories exist, otherwise the category's product list.
        /// </summary>
        private async Task SelectCategory(BrandCategory category)
        {
            if (category == null)
            {
                return;
            }

            // The subcategory request uses the tapped category's own BrandId and CategoryId, while
            // the navigation below passes the page's brand.
            var result = await brandService.GetBrandCategorySubCategories(new BrandCategoriesQueryParameter
            {
                BrandId = category.BrandId,
                CategoryId = category.CategoryId
            });

            // If any subcategory exists, the user goes one level deeper. A null result or an empty
            // list opens that category's product list instead.
            if (result?.SubCategories != null && result.SubCategories.Any())
            {
                await navigationService.Navigate(typeof(BrandCategoryViewModel), new CategoryViewModelParameter
                {
                    Brand = brand,
                    BrandCategory = category
                });
            }
            else
            {
                await navigationService.Navigate(typeof(ProductListViewModel), new ProductListViewModelParameter
                {
                    ListType = ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts,
                    Brand = brand,
                    BrandCategory = category
                });
            }
        }

        private async Task SelectProductLine(BrandProductLine productLine)
        {
            if (productLine == null)
            {
                return;
            }

            // Product lines have no further levels, so a non-null tap always opens the product
            // list for that line.
            await navigationService.Navigate<ProductListViewModelParameter>(typeof(ProductListViewModel), new ProductListViewModelParameter
            {
                ListType = ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts,
                Brand = brand,
                BrandProductLine = productLine
            });
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            // Starts from the base menu and only adds to it.
            var toolMenu = base.GetOverflowToolMenu();
            // The brand website entry appears only when the brand has an external URL.
            if (!string.IsNullOrEmpty(brand?.ExternalUrl))
            {
                toolMenu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewBrandWebsite.Localized(),
                    Action = ViewBrandWebsite
                });
            }

            return toolMenu;
        }

        protected void ViewBrandWebsite()
        {
            // The URL is logged before the check, so an empty URL is logged too.
            Logger.LogInfo("ViewBrandsWebsite {0} WebsitePath: {1} ", typeName, brand?.ExternalUrl);
            var externalUrl = brand?.ExternalUrl;
            // The menu entry is only added for a non-empty URL, but the URL is checked again here.
            // Without one, the data error popup is shown instead.
            if (!string.IsNullOrEmpty(externalUrl))
            {
                var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewOnWebsite, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyUrl, externalUrl);
                // The view-on-website event is recorded before the URL is handed to the platform
                // to open.
                trackingService.TrackEvent(analyticsEvent);
                platformService.DisplayUrl(externalUrl);
                return;
            }

            DisplayDataErrorPopup();
        }
    }
}
