/*
 * Keeps the shopper's bearer token on the client and in secure storage, keyed to the store host it
 * was issued on, so a restart or a switch back to that host picks it up again. The constructor,
 * IsAuthenticatedAsync, LogInAsync and LogoutAsync first call RestoreToken, which reloads only
 * when Client.Host differs from the host last loaded. SetToken updates fields, client and storage
 * together. Sign-in and sign-out call InvalidateCache, and sign-out publishes
 * UserSignedOutMessage.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.API.Services.Messages;
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// Signs the shopper in with user name and password. The bearer token is kept on the client
    /// and in secure storage (per store address), so a restart stays signed in until it expires.
    /// </summary>
    public class AuthenticationService : ServiceBase, IAuthenticationService
    {
        private const string TokenUrl = "/api/v1/authentication/token";
        private const string ResetPasswordUrl = "/api/v1/accounts/resetpassword";
        /// <summary>
        /// Three storage keys saved and removed together; a token is restored only when the saved
        /// host equals Client.Host.
        /// </summary>
        private const string TokenStorageKey = "authenticationToken";
        private const string ExpiresStorageKey = "authenticationTokenExpires";
        private const string HostStorageKey = "authenticationTokenHost";

        private readonly ISecureStorageService secureStorageService;
        private readonly IMvxMessenger messenger;
        private string token;
        private DateTimeOffset expires;
        /// <summary>
        /// The host whose state was last loaded or written; RestoreToken does nothing while
        /// Client.Host still equals it.
        /// </summary>
        private string restoredForHost;

        public AuthenticationService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService, ISecureStorageService secureStorageService, IMvxMessenger messenger)
            : base(clientService, networkService, trackingService, cacheService)
        {
            this.secureStorageService = secureStorageService;
            this.messenger = messenger;
            // Loads a saved token as soon as the service is built, so the client carries it before
            // any request.
            RestoreToken();
        }

        public async Task<bool> IsAuthenticatedAsync()
        {
            RestoreToken();
            if (token == null)
            {
                return false;
            }

            var expired = expires <= DateTimeOffset.UtcNow;
            if (!expired && (NetworkService == null || NetworkService.IsOnline()))
            {
                // The server may have dropped the token (e.g. it was restarted): ask it.
                using (var response = await GetAsyncRaw(TokenUrl).ConfigureAwait(false))
                {
                    // Only a 401 expires it; a null response leaves the token valid.
                    expired = response != null && response.StatusCode == HttpStatusCode.Unauthorized;
                }
            }

            if (expired)
            {
                // Passing true skips the server delete call and flags the published message as an
                // expiry.
                await LogoutAsync(true).ConfigureAwait(false);
                return false;
            }

            return true;
        }

        public async Task<(bool success, ErrorResponse errorResponse)> LogInAsync(string userName, string password)
        {
            RestoreToken();
            var response = await PostAsyncRaw(TokenUrl, new TokenRequest { UserName = userName, Password = password }).ConfigureAwait(false);
            // A null response means no answer was read, reported as failure without an error.
            if (response == null)
            {
                return (false, null);
            }

            if (!response.IsSuccessStatusCode)
            {
                return (false, new ErrorResponse { StatusCode = (int)response.StatusCode, Message = await ReadMessageAsync(response).ConfigureAwait(false) });
            }

            var result = await ReadModelAsync<TokenResult>(response).ConfigureAwait(false);
            if (string.IsNullOrEmpty(result?.AccessToken))
            {
                return (false, null);
            }

            // ExpiresIn counts seconds from now: 1200 gives an expiry 20 minutes after this call.
            SetToken(result.AccessToken, DateTimeOffset.UtcNow.AddSeconds(result.ExpiresIn));
            InvalidateCache();
            return (true, null);
        }

        public async Task LogoutAsync(bool isRefreshTokenExpired)
        {
            RestoreToken();
            // The delete is sent only while a token is held and not known to be expired; local
            // state is cleared either way.
            if (token != null && !isRefreshTokenExpired)
            {
                await DeleteAsyncNoCache(TokenUrl).ConfigureAwait(false);
            }

            SetToken(null, DateTimeOffset.MinValue);
            InvalidateCache();
            messenger?.Publish(new UserSignedOutMessage(this, isRefreshTokenExpired));
        }

        /// <summary>Asks the store to send a password reset to the user; true when it took the request.</summary>
        public async Task<bool> ResetPasswordAsync(string userName)
        {
            using (var response = await PostAsyncRaw(ResetPasswordUrl, new ResetPasswordRequest { UserName = userName }).ConfigureAwait(false))
            {
                return response != null && response.IsSuccessStatusCode;
            }
        }

        /// <summary>Puts the token saved for the current store address (if any) on the client.</summary>
        private void RestoreToken()
        {
            var host = Client.Host;
            // An empty host has nothing to match storage against, and an unchanged host is already
            // loaded, so storage is read once per host.
            if (string.IsNullOrEmpty(host) || host == restoredForHost)
            {
                return;
            }

            restoredForHost = host;
            // Cleared before reading, so a missing, mismatched or unreadable entry leaves the user
            // signed out for this host.
            token = null;
            expires = DateTimeOffset.MinValue;
            try
            {
                if (secureStorageService != null && secureStorageService.Load(HostStorageKey) == host)
                {
                    var savedToken = secureStorageService.Load(TokenStorageKey);
                    if (!string.IsNullOrEmpty(savedToken) &&
                        long.TryParse(secureStorageService.Load(ExpiresStorageKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var ticks))
                    {
                        token = savedToken;
                        expires = new DateTimeOffset(ticks, TimeSpan.Zero);
                    }
                }
            }
            catch (Exception exception)
            {
                // A storage failure is tracked, not thrown; the client then gets a null token.
                TrackingService?.TrackException(exception);
            }

            // Runs even when nothing was found, so a token from the previous host comes off the
            // client.
            Client.SetAuthorizationToken(token);
        }

        private void SetToken(string newToken, DateTimeOffset newExpires)
        {
            token = newToken;
            expires = newExpires;
            // Marks this host as loaded, so the next RestoreToken does not overwrite the new token
            // from storage.
            restoredForHost = Client.Host;
            Client.SetAuthorizationToken(token);
            try
            {
                if (token == null)
                {
                    // A null token removes all three keys, so no stale host and token pair can be
                    // restored.
                    secureStorageService?.Remove(TokenStorageKey);
                    secureStorageService?.Remove(ExpiresStorageKey);
                    secureStorageService?.Remove(HostStorageKey);
                }
                else
                {
                    secureStorageService?.Save(HostStorageKey, Client.Host);
                    secureStorageService?.Save(TokenStorageKey, token);
                    // Expiry goes out as UtcTicks, the form RestoreToken parses back with a zero
                    // offset.
                    secureStorageService?.Save(ExpiresStorageKey, expires.UtcTicks.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
            }
        }

        /// <summary>Sign-in request body.</summary>
        public class TokenRequest
        {
            public string UserName { get; set; }

            public string Password { get; set; }
        }

        /// <summary>Sign-in answer: the bearer token and its lifetime in seconds.</summary>
        public class TokenResult
        {
            public string AccessToken { get; set; }

            /// <summary>
            /// Lifetime in seconds, added to the current UTC time on sign-in.
            /// </summary>
            public int ExpiresIn { get; set; }

            public string UserName { get; set; }
        }

        public class ResetPasswordRequest
        {
            public string UserName { get; set; }
        }
    }
}
