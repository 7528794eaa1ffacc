namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Mobile app settings. StartingCategoryForBrowsing is a category id (text) or null.
    /// </summary>
    public class MobileAppSettings : BaseModel
    {
        public bool HasCheckout { get; set; }

        public string CheckoutUrl { get; set; }

        public string StartingCategoryForBrowsing { get; set; }
    }
}
