namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A sort a product list supports; SortType is sent back as the query's sort.
    /// </summary>
    public class SortOption
    {
        public string DisplayName { get; set; }

        public string SortType { get; set; }
    }
}
