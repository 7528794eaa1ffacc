/*
 * Search history for locations that adds a way to clear stored queries.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System.Threading.Tasks;

    public interface ILocationSearchHistoryService : ISearchHistoryService
    {
        Task ClearHistory();
    }
}
