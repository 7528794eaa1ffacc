/*
 * Keeps the content administrator's bearer token in memory only, tied to the host it was issued
 * on, and sends its calls through the admin client handed to the base class. LogInAsync stores
 * token, expiry and host and puts the token on the client. IsAuthenticatedAsync treats a passed
 * expiry or a changed Client.Host as signed out, and otherwise, when online, asks the token
 * endpoint. Each expired path ends in LogoutAsync, which clears the state and publishes
 * AdminSignedOutMessage.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.API.Services.Messages;
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// Signs the content administrator in and out through the admin client (its own cookies and
    /// token), for previewing content. The sign-in lasts while the app runs.
    /// </summary>
    public class AdminAuthenticationService : ServiceBase, IAdminAuthenticationService
    {
        private const string TokenUrl = "/api/v1/admin/authentication/token";
        private const string ResetPasswordUrl = "/api/v1/admin/accounts/resetpassword";

        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Null means not signed in.
        /// </summary>
        private string token;
        private DateTimeOffset expires;
        /// <summary>
        /// The Client.Host the token was issued on; any other host makes the token count as
        /// expired.
        /// </summary>
        private string host;

        public AdminAuthenticationService(IAdminClientService adminClientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService, IMvxMessenger messenger)
            : base(adminClientService, networkService, trackingService, cacheService)
        {
            this.messenger = messenger;
        }

        public async Task<bool> IsAuthenticatedAsync()
        {
            if (token == null)
            {
                return false;
            }

            // Example: a token issued on host A counts as expired once the client points at host
            // B, even with time left.
            var expired = expires <= DateTimeOffset.UtcNow || host != Client.Host;
            // With no network service, or while online, the server is asked; offline, the local
            // expiry alone decides. A null response keeps the token valid; only a 401 expires it.
            if (!expired && (NetworkService == null || NetworkService.IsOnline()))
            {
                using (var response = await GetAsyncRaw(TokenUrl).ConfigureAwait(false))
                {
                    expired = response != null && response.StatusCode == HttpStatusCode.Unauthorized;
                }
            }

            if (expired)
            {
                await LogoutAsync().ConfigureAwait(false);
                return false;
            }

            return true;
        }

        public async Task<(bool success, ErrorResponse errorResponse)> LogInAsync(string userName, string password)
        {
            // Reuses the shopper service's request body, posted to the admin token endpoint.
            var body = new AuthenticationService.TokenRequest { UserName = userName, Password = password };
            using (var response = await PostAsyncRaw(TokenUrl, body).ConfigureAwait(false))
            {
                if (response == null)
                {
                    return (false, null);
                }

                if (!response.IsSuccessStatusCode)
                {
                    return (false, new ErrorResponse { StatusCode = (int)response.StatusCode, Message = await ReadMessageAsync(response).ConfigureAwait(false) });
                }

                var result = await ReadModelAsync<AuthenticationService.TokenResult>(response).ConfigureAwait(false);
                // A success answer without a token is a failure with no error to show.
                if (string.IsNullOrEmpty(result?.AccessToken))
                {
                    return (false, null);
                }

                token = result.AccessToken;
                // ExpiresIn is seconds: 3600 gives now plus one hour.
                expires = DateTimeOffset.UtcNow.AddSeconds(result.ExpiresIn);
                host = Client.Host;
                Client.SetAuthorizationToken(token);
                return (true, null);
            }
        }

        public async Task LogoutAsync()
        {
            // The server is told to drop the token only on the host it was issued on; a token for
            // another host is just forgotten.
            if (token != null && host == Client.Host)
            {
                await DeleteAsyncNoCache(TokenUrl).ConfigureAwait(false);
            }

            token = null;
            host = null;
            Client.SetAuthorizationToken(null);
            messenger?.Publish(new AdminSignedOutMessage(this));
        }

        public async Task<bool> ResetPasswordAsync(string userName)
        {
            using (var response = await PostAsyncRaw(ResetPasswordUrl, new AuthenticationService.ResetPasswordRequest { UserName = userName }).ConfigureAwait(false))
            {
                return response != null && response.IsSuccessStatusCode;
            }
        }
    }
}
