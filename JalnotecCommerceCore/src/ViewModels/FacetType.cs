/*
 * Kinds of search facets: attribute value, brand, product line and category.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum FacetType
    {
        AttributeValueFacet,

        BrandFacet,

        ProductLineFacet,

        CategoryFacet
    }
}
