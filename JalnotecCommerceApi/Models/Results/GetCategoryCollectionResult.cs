namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A level of the category tree.
    /// </summary>
    public class GetCategoryCollectionResult
    {
        public List<Category> Categories { get; set; }
    }
}
