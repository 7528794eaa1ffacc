/*
 * Plain flags with no logic: each is an independent get/set property, so every bool is false and
 * StorefrontAccess is null until filled.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Product display rules. StorefrontAccess is one of StorefrontAccessConstants.
    /// </summary>
    public class ProductSettings : BaseModel
    {
        /// <summary>
        /// A plain string, so any text is accepted; nothing here checks it against the constants.
        /// </summary>
        public string StorefrontAccess { get; set; }

        public bool CanSeePrices { get; set; }

        public bool ShowInventoryAvailability { get; set; }

        public bool RealTimePricing { get; set; }

        public bool RealTimeInventory { get; set; }

        public bool InventoryIncludedWithPricing { get; set; }

        public bool DisplayInventoryPerWarehouse { get; set; }

        public bool DisplayInventoryPerWarehouseOnlyOnProductDetail { get; set; }
    }
}
