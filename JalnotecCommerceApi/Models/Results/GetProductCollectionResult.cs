namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of products with its paging, the search text used and the facets to narrow by.
    /// </summary>
    public class GetProductCollectionResult
    {
        public List<Product> Products { get; set; }

        public Pagination Pagination { get; set; }

        /// <summary>The search text as sent.</summary>
        public string OriginalQuery { get; set; }

        /// <summary>The text the server searched instead, when the original found nothing; else null.</summary>
        public string CorrectedQuery { get; set; }

        public List<SuggestionDto> DidYouMeanSuggestions { get; set; }

        public List<CategoryFacetDto> CategoryFacets { get; set; }

        public List<FacetDto> BrandFacets { get; set; }

        public List<FacetDto> ProductLineFacets { get; set; }

        public List<AttributeTypeFacetDto> AttributeTypeFacets { get; set; }
    }
}
