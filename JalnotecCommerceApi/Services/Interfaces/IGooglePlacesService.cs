namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// The places look-up: a typed place or address to its name and coordinates.
    /// </summary>
    public interface IGooglePlacesService
    {
        /// <summary>The best match for the text; null when nothing matches.</summary>
        Task<GooglePlace> GetPlace(string query);
    }
}
