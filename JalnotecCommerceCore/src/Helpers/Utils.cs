/*
 * Decides from product settings whether the per-warehouse inventory button is shown.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// True only when inventory availability and per-warehouse display are both on, and either
        /// the detail-only restriction is off or this is the detail page. Null settings give false.
        /// Example: detail-only on with isProductDetailPage false gives false.
        /// </summary>
        public static bool IsInventoryPerWarehouseButtonShownAsync(ProductSettings productSettings, bool isProductDetailPage = false)
        {
            var isShowInventory = false;
            if (productSettings != null)
            {
                isShowInventory = productSettings.ShowInventoryAvailability &&
                    productSettings.DisplayInventoryPerWarehouse &&
                    (!productSettings.DisplayInventoryPerWarehouseOnlyOnProductDetail ||
                    (productSettings.DisplayInventoryPerWarehouseOnlyOnProductDetail & isProductDetailPage));
            }

            return isShowInventory;
        }
    }
}
