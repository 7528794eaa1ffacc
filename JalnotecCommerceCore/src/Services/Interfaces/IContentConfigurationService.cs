/*
 * Serves page content for a ContentType in live or preview mode. Live content can be loaded and
 * persisted, then read back from persistence. Preview loading has caching off by default, while
 * live loading has it on.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Pages;
    using Jalnotec.Commerce.Core.ViewModels;
    using System.Threading.Tasks;

    public interface IContentConfigurationService
    {
        ContentMode CurrentContentMode { get; }

        Task<PageContentManagement> GetPersistedLiveContentManagement(ContentType contentType);

        Task<PageContentManagement> LoadAndPersistLiveContentManagement(ContentType contentType, bool useCache = true);

        Task<PageContentManagement> LoadPreviewContentManagement(ContentType contentType, bool useCache = false);
    }
}
