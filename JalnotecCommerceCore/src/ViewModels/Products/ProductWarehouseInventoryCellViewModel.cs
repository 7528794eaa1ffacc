using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services.Interfaces;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    /// <summary>
    /// One row of the stock-per-warehouse panel. A row built without a warehouse is the loading
    /// placeholder shown until the inventory arrives.
    /// </summary>
    public class ProductWarehouseInventoryCellViewModel : BaseCellViewModel
    {
        private readonly IAppConfigurationService appConfigurationService;

        private WarehouseDto warehouse;
        public WarehouseDto Warehouse
        {
            get => warehouse;
            set
            {
                warehouse = value;
                // The placeholder flag and the text follow every warehouse change.
                IsLoading = value == null;
                AvailabilityText = MakeAvailabilityText(value);
                RaisePropertyChanged(() => Warehouse);
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private string availabilityText;
        public string AvailabilityText
        {
            get => availabilityText;
            set
            {
                availabilityText = value;
                RaisePropertyChanged(() => AvailabilityText);
            }
        }

        public ProductWarehouseInventoryCellViewModel(IAppConfigurationService appConfigurationService, WarehouseDto warehouse)
        {
            this.appConfigurationService = appConfigurationService;
            Warehouse = warehouse;
        }

        /// <summary>
        /// With the per-warehouse message option on, the warehouse's availability message is shown
        /// when it has one. Otherwise the quantity is shown without trailing zeros, e.g. 12.50
        /// shows as 12.5.
        /// </summary>
        private string MakeAvailabilityText(WarehouseDto warehouseDto)
        {
            if (warehouseDto == null)
            {
                return string.Empty;
            }

            if (appConfigurationService != null && appConfigurationService.CustomPerWarehouseAvailabilityMessage && !string.IsNullOrEmpty(warehouseDto.Availability?.Message))
            {
                return warehouseDto.Availability.Message;
            }

            return warehouseDto.Qty.ToString("0.##");
        }
    }
}
