namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// The mobile content server: pages made of app widgets.
    /// </summary>
    public interface IMobileContentService
    {
        /// <summary>
        /// The page's JSON as the server sends it; null when the server does not have the page or
        /// cannot be reached. With useCache, the last copy is returned when no answer comes.
        /// </summary>
        Task<string> GetPageContenManagmentString(string pageKey, bool useCache);
    }
}
