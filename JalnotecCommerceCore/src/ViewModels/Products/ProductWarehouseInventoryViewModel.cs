/*
 * Loads and shows per-warehouse stock for one product. PresentWarehouseInventory is the entry
 * point: it sends an analytics event, resets the list, opens the inventory display, then fills
 * Warehouses. It uses the real-time inventory call or a product query expanded with warehouses,
 * depending on the configured real-time support. Both loaders only assign Warehouses, and the
 * entry point reads it afterwards. Null means the load failed, which raises an error alert and
 * closes the display, while an empty list shows a no-warehouses message. ParentScreenName is read
 * into the event, so set it before presenting.
 */
using FFImageLoading;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductWarehouseInventoryViewModel : MvxViewModel
    {
        private readonly IProductService productService;
        private readonly ITrackingService trackingService;
        private readonly IWebsiteService websiteService;
        private readonly IPlatformService platformService;
        private readonly IAppConfigurationService appConfigurationService;

        private string parentScreenName;
        public string ParentScreenName
        {
            get => parentScreenName;
            set
            {
                parentScreenName = value;
                RaisePropertyChanged(() => ParentScreenName);
            }
        }

        private string headerTitleLabel;
        public string HeaderTitleLabel
        {
            get => headerTitleLabel;
            set
            {
                headerTitleLabel = value;
                RaisePropertyChanged(() => HeaderTitleLabel);
            }
        }

        private IList<ProductWarehouseInventoryCellViewModel> warehouses;
        public IList<ProductWarehouseInventoryCellViewModel> Warehouses
        {
            get => warehouses;
            set
            {
                // Every assigned list is copied and ordered by warehouse name. A null list stays
                // null, and a cell with no warehouse gets a null key, which OrderBy places first.
                warehouses = value?.OrderBy(o => o.Warehouse?.Name).ToList();

                RaisePropertyChanged(() => Warehouses);
            }
        }

        private bool noWarehousesTextIsVisible;
        public bool NoWarehousesTextIsVisible
        {
            get => noWarehousesTextIsVisible;
            set
            {
                noWarehousesTextIsVisible = value;
                RaisePropertyChanged(() => NoWarehousesTextIsVisible);
            }
        }

        private string noWarehousesText;
        public string NoWarehousesText
        {
            get => noWarehousesText;
            set
            {
                noWarehousesText = value;
                RaisePropertyChanged(() => NoWarehousesText);
            }
        }

        public ProductWarehouseInventoryViewModel(IProductService productService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IWebsiteService websiteService, IPlatformService platformService)
        {
            this.productService = productService;
            this.trackingService = trackingService;
            this.websiteService = websiteService;
            this.platformService = platformService;
            this.appConfigurationService = appConfigurationService;
        }

        public async Task PresentWarehouseInventory(WarehouseInventoryViewParameters parameters)
        {
            HeaderTitleLabel = LocalizationExtensions.Localized(LocalizationConstants.Keyword.WarehouseInventory);

            // The event carries ParentScreenName and the product number from the parameters.
            var analyticEvent = new Jalnotec.Commerce.API.Services.Interfaces.AnalyticsEvent(AnalyticsConstants.EventViewWarehouseAvailability, ParentScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, parameters.ProductNumber);

            trackingService.TrackEvent(analyticEvent);

            // Resetting to the one-cell list and hiding the message clears any results from an
            // earlier call before the display opens.
            ClearWarehouses();
            NoWarehousesTextIsVisible = false;

            platformService.DisplayWarehouseInventory(true, this);

            // realtimeConfigPerformed stays false when the setting is null or any value other than
            // the three inventory modes below, so those cases fall back to GetProductInventory.
            var realtimeConfigType = await appConfigurationService.GetRealtimeSupportType();
            var realtimeConfigPerformed = false;
            if (realtimeConfigType != null)
            {
                var realtimeConfigTypeValue = realtimeConfigType.Value;
                switch (realtimeConfigTypeValue)
                {
                    case RealTimeSupport.RealTimeInventory:
                    case RealTimeSupport.RealTimePricingAndInventory:
                    case RealTimeSupport.RealTimePricingWithInventoryIncluded:
                        // parameters.Id must have a value, because both loaders read .Value on it.
                        await GetRealTimeInventory(parameters.Id, parameters.UnitOfMeasure);
                        realtimeConfigPerformed = true;
                        break;
                }
            }
            if (!realtimeConfigPerformed)
            {
                await GetProductInventory(parameters.Id, parameters.UnitOfMeasure);
            }

            // Both loaders always assign Warehouses. Null here therefore never comes from the
            // ClearWarehouses placeholder. It comes only from a null product result or a product
            // missing from the real-time response.
            if (Warehouses == null)
            {
                var message = await websiteService.GetSiteMessage(SiteMessageConstants.NameRealTimeInventoryLoadFail,
                    SiteMessageConstants.ValueRealTimeInventoryLoadFail);

                platformService.DisplayNoResultAlert(LocalizationExtensions.Localized(LocalizationConstants.Keyword.Error), message, LocalizationExtensions.Localized(LocalizationConstants.Keyword.OK));

                // Closes the inventory display again after the alert, since there is nothing to
                // list.
                platformService.DisplayWarehouseInventory(false, this);
            }
            else if (Warehouses.Count == 0)
            {
                var message = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppNoWarehousesError,
                    SiteMessageConstants.DefaultMobileAppNoWarehousesError);

                // Swaps in a fresh empty list and reveals the message in place of rows.
                Warehouses = new List<ProductWarehouseInventoryCellViewModel>();
                NoWarehousesText = message;
                NoWarehousesTextIsVisible = true;
            }
        }

        /// <summary>
        /// Seeds Warehouses with a single cell built around a null warehouse. This leaves the list
        /// non-null with Count 1 until a loader replaces it, and the null-warehouse cell passes
        /// through the sorting setter.
        /// </summary>
        private void ClearWarehouses()
        {
            Warehouses = new List<ProductWarehouseInventoryCellViewModel>
            {
                new ProductWarehouseInventoryCellViewModel(appConfigurationService, null)
            };
        }

        protected async Task GetProductInventory(Guid? productId, string unitOfMeasure)
        {
            // Asks the product endpoint to expand warehouse data for the requested unit of
            // measure, with ReplaceProducts explicitly false.
            var parameters = new ProductQueryParameters
            {
                Expand = "warehouses",
                UnitOfMeasure = unitOfMeasure,
                ReplaceProducts = false
            };

            var productResult = await productService.GetProduct(productId.Value, parameters);
            // A null productResult leaves Warehouses null, which is the failure path. Otherwise
            // each returned warehouse becomes one cell, and the setter then sorts them by name.
            Warehouses = productResult?.Product.Warehouses.Select(o => new ProductWarehouseInventoryCellViewModel(appConfigurationService, o)).ToList();
        }

        /// <summary>
        /// Fills Warehouses from the real-time inventory call and distinguishes two outcomes. If
        /// the product is missing from the response, Warehouses becomes null, which the caller
        /// treats as a load failure. If the product is found but no entry matches the unit of
        /// measure, Warehouses becomes an empty list, which shows the no-warehouses message.
        /// </summary>
        protected async Task GetRealTimeInventory(Guid? productId, string unitOfMeasure)
        {
            var realtimeParameters = new Jalnotec.Commerce.API.Models.Parameters.RealTimeInventoryParameters
            {
                ProductIds = new List<Guid> { productId.Value },
                Expand = "warehouses"
            };

            var getRealTimeInventoryResult = await this.productService.GetProductRealTimeInventory(realtimeParameters);

            var productInventory = getRealTimeInventoryResult?.RealTimeInventoryResults.Find(o => o.ProductId == productId);
            if (productInventory != null)
            {
                // Unit of measure is matched ignoring case under the current culture, so a request
                // for "ea" finds an entry stored as "EA". The first match wins.
                var inventoryWarehousesDto = productInventory.InventoryWarehousesDtos.Find(o => o.UnitOfMeasure.Equals(unitOfMeasure, System.StringComparison.CurrentCultureIgnoreCase));

                if (inventoryWarehousesDto != null)
                {
                    Warehouses = inventoryWarehousesDto.WarehouseDtos.Select(o =>
                        new ProductWarehouseInventoryCellViewModel(appConfigurationService, o)).ToList();
                }
                else
                {
                    this.Warehouses = new List<ProductWarehouseInventoryCellViewModel>();
                }
            }
            else
            {
                this.Warehouses = null;
            }
        }
    }
}
