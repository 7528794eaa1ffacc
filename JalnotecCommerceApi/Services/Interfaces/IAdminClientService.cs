namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Net;

    /// <summary>
    /// A second client with its own cookies, used for the content administrator's session.
    /// </summary>
    public interface IAdminClientService : IClientService
    {
        /// <summary>The content mode signature cookie the server set on the admin session; null when none.</summary>
        Cookie CMSCurrentContentModeSignartureCookie { get; }
    }
}
