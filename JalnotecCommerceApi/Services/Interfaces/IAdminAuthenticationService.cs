namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Signs the content administrator in and out (through the admin client).
    /// </summary>
    public interface IAdminAuthenticationService
    {
        Task<bool> IsAuthenticatedAsync();

        /// <summary>Signs the administrator in; on failure the server's error.</summary>
        Task<(bool success, ErrorResponse errorResponse)> LogInAsync(string userName, string password);

        /// <summary>Signs the administrator out and publishes AdminSignedOutMessage.</summary>
        Task LogoutAsync();

        /// <summary>Asks the store to send the administrator a password reset; true when the store took the request.</summary>
        Task<bool> ResetPasswordAsync(string userName);
    }
}
