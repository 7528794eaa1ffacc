/*
 * The source a product carousel takes its products from.
 */
namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    public enum ProductCarouselType
    {
        FeaturedCategory,
        TopSellers,
        RecentlyViewed,
        WebsiteCrossSell
    }
}
