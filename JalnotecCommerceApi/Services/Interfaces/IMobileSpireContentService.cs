namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// The page content server: pages with a status code and page information whose widgets the
    /// app converts.
    /// </summary>
    public interface IMobileSpireContentService
    {
        /// <summary>
        /// The page's JSON as the server sends it; null when the server does not have the page or
        /// cannot be reached. With useCache, the last copy is returned when no answer comes.
        /// </summary>
        Task<string> GetPageContenManagmentString(string pageKey, bool useCache);
    }
}
