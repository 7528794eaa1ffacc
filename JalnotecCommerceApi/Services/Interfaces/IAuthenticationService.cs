namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Signs the shopper in and out of the store.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>Whether a user is signed in; an expired sign-in is ended here (UserSignedOutMessage).</summary>
        Task<bool> IsAuthenticatedAsync();

        /// <summary>Signs in with user name and password; on failure the server's error.</summary>
        Task<(bool success, ErrorResponse errorResponse)> LogInAsync(string userName, string password);

        /// <summary>Signs out and publishes UserSignedOutMessage.</summary>
        Task LogoutAsync(bool isRefreshTokenExpired);

        /// <summary>Asks the store to send the user a password reset; true when the store took the request.</summary>
        Task<bool> ResetPasswordAsync(string userName);
    }
}
