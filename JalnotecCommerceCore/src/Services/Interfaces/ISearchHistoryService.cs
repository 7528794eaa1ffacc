/*
 * Persists search queries and loads them back as a list; SearchQueryHistoryCount can be set by
 * callers.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ISearchHistoryService
    {
        int SearchQueryHistoryCount { get; set; }

        Task PersistSearchQuery(string searchQuery);

        Task<List<string>> LoadSearchQueryHistory();
    }
}
