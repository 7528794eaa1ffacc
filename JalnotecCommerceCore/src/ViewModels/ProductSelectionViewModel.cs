/*
 * Backs a titled, horizontally scrolled product list. Its owner sets Title, Products and
 * IsLoading, and the view binds SelectProductCommand, which navigates to the detail screen for the
 * tapped item. After Products is filled, the owner may call LoadRealTimePricingIfNeeded. That
 * method overwrites the price of each eligible item with a live price, and it sets each item's
 * IsLoadingPrice around the request so the rows can show progress. The navigation service is used
 * only for selection, the configuration and product services only for pricing, and the tracking
 * service only for pricing failures.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Products;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// A titled, horizontally scrolled list of products (product carousel widget, related products).
    /// Selecting a product opens its detail.
    /// </summary>
    public class ProductSelectionViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService navigationService;
        private readonly ITrackingService trackingService;
        private readonly IAppConfigurationService appConfigurationService;
        private readonly IProductService productService;

        private string title;
        private MvxObservableCollection<ProductListItemViewModel> products;
        private bool isLoading;
        private ProductCarouselType carouselType;
        private Guid selectedCategoryId;
        private MvxAsyncCommand<ProductListItemViewModel> selectProductCommand;

        public ProductSelectionViewModel(IMvxNavigationService navigationService,
                                         ITrackingService trackingService,
                                         IAppConfigurationService appConfigurationService,
                                         IProductService productService)
        {
            this.navigationService = navigationService;
            this.trackingService = trackingService;
            this.appConfigurationService = appConfigurationService;
            this.productService = productService;
        }

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        /// <summary>
        /// Items with a null Product are loading placeholders.
        /// </summary>
        public MvxObservableCollection<ProductListItemViewModel> Products
        {
            get => this.products;
            set
            {
                this.products = value;
                this.RaisePropertyChanged(() => this.Products);
            }
        }

        public bool IsLoading
        {
            get => this.isLoading;
            set
            {
                this.isLoading = value;
                this.RaisePropertyChanged(() => this.IsLoading);
            }
        }

        public ProductCarouselType CarouselType
        {
            get => this.carouselType;
            set
            {
                this.carouselType = value;
                this.RaisePropertyChanged(() => this.CarouselType);
            }
        }

        /// <summary>
        /// The category of a featured-category list; Guid.Empty when there is none.
        /// </summary>
        public Guid SelectedCategoryId
        {
            get => this.selectedCategoryId;
            set
            {
                this.selectedCategoryId = value;
                this.RaisePropertyChanged(() => this.SelectedCategoryId);
            }
        }

        public MvxAsyncCommand<ProductListItemViewModel> SelectProductCommand
        {
            get
            {
                // Created once and then cached, so every read by a binding returns the same
                // command instance.
                this.selectProductCommand = this.selectProductCommand ?? new MvxAsyncCommand<ProductListItemViewModel>(this.SelectProduct);
                return this.selectProductCommand;
            }
        }

        /// <summary>
        /// With real-time pricing, asks the server for the current price of each shown product
        /// (quantity 1 in its selected unit). Products needing a quote, hidden prices and
        /// placeholders are skipped. Not awaited by callers; failures are tracked.
        /// </summary>
        public async void LoadRealTimePricingIfNeeded()
        {
            // A null Products list gives null here. Null entries and placeholders with a null
            // Product are both filtered out.
            var items = this.Products?
                .Where(p => p?.Product != null && !p.PriceIsHidden && !p.Product.QuoteRequired)
                .ToList();
            // Leaves before any service call, so no item's IsLoadingPrice is touched when nothing
            // is eligible.
            if (items == null || items.Count == 0)
            {
                return;
            }

            try
            {
                var realTimeSupport = await this.appConfigurationService.GetRealtimeSupportType();
                // Only the three real-time pricing modes continue. For example, a site with
                // real-time inventory alone returns here and keeps the prices the items came with.
                if (realTimeSupport != RealTimeSupport.RealTimePricingOnly
                    && realTimeSupport != RealTimeSupport.RealTimePricingWithInventoryIncluded
                    && realTimeSupport != RealTimeSupport.RealTimePricingAndInventory)
                {
                    return;
                }

                // An unknown (null) pricing setting is treated as disabled.
                if (!((await this.appConfigurationService.ProductPricingEnabled()) ?? false))
                {
                    return;
                }

                // Set before the request is built, so the rows show loading for the whole await.
                // The finally below clears the flags on every path, including a failure.
                items.ForEach(i => i.IsLoadingPrice = true);

                // Builds one query per eligible item, each for quantity 1 in the product's
                // selected unit. All of them go out in a single request.
                var parameters = items.Select(i => new ProductPriceQueryParameter
                {
                    ProductId = i.Product.Id,
                    QtyOrdered = 1,
                    UnitOfMeasure = i.Product.SelectedUnitOfMeasure
                }).ToList();

                var pricingResult = await this.productService.GetProductRealTimePrices(parameters);

                // An item without a matching result keeps the price it came with.
                foreach (var item in items)
                {
                    // Results are matched by product id, first match. Two items for the same
                    // product therefore both receive the same pricing.
                    var pricing = pricingResult?.RealTimePricingResults?.FirstOrDefault(p => p.ProductId.Equals(item.Product.Id));
                    if (pricing != null)
                    {
                        item.Pricing = pricing;
                    }
                }
            }
            catch (Exception exception)
            {
                // The method is async void and gives callers no task to observe. Failures are
                // therefore caught and tracked here, and the items keep their earlier prices.
                this.trackingService.TrackException(exception);
            }
            finally
            {
                items.ForEach(i => i.IsLoadingPrice = false);
            }
        }

        private async Task SelectProduct(ProductListItemViewModel item)
        {
            // Placeholders and null items do nothing when tapped.
            if (item?.Product == null)
            {
                return;
            }

            // Passes the list item's product, which ProductDetailViewModel stores and then reloads
            // in full by its id.
            await this.navigationService.Navigate<ProductDetailViewModel, Product>(item.Product);
        }
    }
}
