namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Paging facts of a list answer: the page returned, the totals and the sort in force.
    /// </summary>
    public class Pagination
    {
        public int Page { get; set; }

        public int PageSize { get; set; }

        public int NumberOfPages { get; set; }

        public int TotalItemCount { get; set; }

        /// <summary>The sort the server applied; one of SortOptions' SortType.</summary>
        public string SortType { get; set; }

        /// <summary>The sorts the list supports (product lists).</summary>
        public List<SortOption> SortOptions { get; set; }
    }
}
