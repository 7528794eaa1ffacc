namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;

    public static class PickUpLocationAddressHelper
    {
        /// <summary>
        /// Builds a new pick-up location cell and fills it from the warehouse. A null warehouse
        /// gives a cell with empty texts, whose hours and directions commands do nothing.
        /// </summary>
        public static PickUpLocationViewModel CreatePickUpLocationViewModel(IPlatformService platformService, IMapService mapService, Warehouse warehouse, bool hasAction, bool isSelectable)
        {
            var result = new PickUpLocationViewModel(platformService, mapService)
            {
                HasAction = hasAction,
                IsSelectable = isSelectable
            };

            UpdatePickUpLocationViewModel(result, warehouse);
            return result;
        }

        public static void UpdatePickUpLocationViewModel(PickUpLocationViewModel pickUpLocationViewModel, Warehouse warehouse)
        {
            // A null warehouse leaves the cell as it was.
            if (warehouse == null)
            {
                return;
            }

            pickUpLocationViewModel.Warehouse = warehouse;
            // The description is the name customers know; the code-like Name is the fallback.
            pickUpLocationViewModel.WarehouseName = string.IsNullOrWhiteSpace(warehouse.Description) ? warehouse.Name : warehouse.Description;
            // A blank Address2 gives Address1 alone. Otherwise the result is "Address1, Address2".
            pickUpLocationViewModel.ThreeLinesViewModel.FirstLineValue = string.IsNullOrWhiteSpace(warehouse.Address2) ? warehouse.Address1 : $"{warehouse.Address1}, {warehouse.Address2}";
            pickUpLocationViewModel.ThreeLinesViewModel.SecondLineValue = $"{warehouse.City}, {warehouse.State} {warehouse.PostalCode}";
            pickUpLocationViewModel.ThreeLinesViewModel.ThirdLineValue = warehouse.Phone;
            // Only a searched list knows distances; a distance of zero or less shows nothing.
            pickUpLocationViewModel.Distance = warehouse.Distance > 0
                ? $"{warehouse.Distance:0.00} {LocalizationConstants.Keyword.DistanceUnit.Localized()}"
                : string.Empty;
        }
    }
}
