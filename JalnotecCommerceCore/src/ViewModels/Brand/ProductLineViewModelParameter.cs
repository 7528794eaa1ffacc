namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    /// <summary>
    /// Navigation parameter for the brand product line screen, carrying the brand whose product
    /// lines are listed. A plain field with no change notification.
    /// </summary>
    public class ProductLineViewModelParameter
    {
        public Jalnotec.Commerce.API.Models.Brand Brand;
    }
}
