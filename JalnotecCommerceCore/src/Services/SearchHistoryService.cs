namespace Jalnotec.Commerce.Core.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Newtonsoft.Json;

    /// <summary>
    /// Keeps the product search queries in local storage as a JSON list, newest first. A query
    /// that is searched again moves to the front instead of being stored twice.
    /// </summary>
    public class SearchHistoryService : ISearchHistoryService
    {
        private const string SearchQueryHistoryKey = "SearchQueryHistory";

        protected readonly ILocalStorageService localStorageService;

        public SearchHistoryService(ILocalStorageService localStorageService)
        {
            this.localStorageService = localStorageService;
        }

        public int SearchQueryHistoryCount { get; set; } = 16;

        /// <summary>
        /// The local storage key the list is kept under.
        /// </summary>
        protected virtual string StorageKey => SearchQueryHistoryKey;

        public Task PersistSearchQuery(string searchQuery)
        {
            // Blank queries are never stored.
            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                return Task.CompletedTask;
            }

            var query = searchQuery.Trim();
            var history = this.Load();
            // The comparison ignores case, so "Pipe" and "pipe" share one entry holding the latest
            // spelling.
            history.RemoveAll(o => string.Equals(o, query, System.StringComparison.OrdinalIgnoreCase));
            history.Insert(0, query);

            this.Save(this.Limit(history));

            return Task.CompletedTask;
        }

        public Task<List<string>> LoadSearchQueryHistory()
        {
            return Task.FromResult(this.Limit(this.Load()));
        }

        /// <summary>
        /// A count of zero or less sets no limit.
        /// </summary>
        private List<string> Limit(List<string> history)
        {
            return this.SearchQueryHistoryCount > 0 ? history.Take(this.SearchQueryHistoryCount).ToList() : history;
        }

        protected List<string> Load()
        {
            var json = this.localStorageService.Load(this.StorageKey);
            if (string.IsNullOrEmpty(json))
            {
                return new List<string>();
            }

            try
            {
                return JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
            }
            catch (JsonException)
            {
                // A stored value that is not a list starts a fresh history.
                return new List<string>();
            }
        }

        protected void Save(List<string> history)
        {
            this.localStorageService.Save(this.StorageKey, JsonConvert.SerializeObject(history));
        }
    }
}
