namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// Which categories top sellers are taken from: all, or the widget's selected categories.
    /// </summary>
    public enum TopSellersCategoriesSpan
    {
        All,
        Selected
    }
}
