// Sign-in area of the CommerceServer stand-in: seeded users (shoppers and content administrators)
// with passwords; sign-in issues a bearer token that expires after the seeded lifetime.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// A seeded user. Buyers reach the bill-tos in BillToIds; a sales rep (IsSalesPerson) reaches
    /// every customer whose SalespersonNumber is theirs. A buyer's AssignedSalespersonNumber names
    /// the sales rep who looks after them.
    /// </summary>
    public class UserRecord
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsSalesPerson { get; set; }

        public string SalespersonNumber { get; set; }

        public string AssignedSalespersonNumber { get; set; }

        public List<string> BillToIds { get; set; } = new List<string>();

        public string DefaultBillToId { get; set; }

        public string DefaultShipToId { get; set; }

        public string DisplayName => $"{FirstName} {LastName}".Trim();
    }

    public class AuthSeed
    {
        public int TokenLifetimeMinutes { get; set; } = 720;

        public List<UserRecord> Users { get; set; } = new List<UserRecord>();

        public List<UserRecord> Admins { get; set; } = new List<UserRecord>();
    }

    /// <summary>
    /// The users from seed/auth.json and the tokens issued to them.
    /// </summary>
    public class UserStore
    {
        private readonly ConcurrentDictionary<string, IssuedToken> tokens = new ConcurrentDictionary<string, IssuedToken>();
        private readonly ConcurrentDictionary<string, IssuedToken> webCodes = new ConcurrentDictionary<string, IssuedToken>();

        public UserStore(AuthSeed seed)
        {
            seed = seed ?? new AuthSeed();
            All = seed.Users ?? new List<UserRecord>();
            Admins = seed.Admins ?? new List<UserRecord>();
            TokenLifetime = TimeSpan.FromMinutes(seed.TokenLifetimeMinutes > 0 ? seed.TokenLifetimeMinutes : 720);
        }

        /// <summary>The shoppers (buyers and sales reps).</summary>
        public IReadOnlyList<UserRecord> All { get; }

        /// <summary>The content administrators.</summary>
        public IReadOnlyList<UserRecord> Admins { get; }

        public TimeSpan TokenLifetime { get; set; }

        public UserRecord Find(string userName)
        {
            return All.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        public UserRecord FindAdmin(string userName)
        {
            return Admins.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new token for the user, or null when the user name and password do not match.</summary>
        public IssuedToken SignIn(string userName, string password, bool admin)
        {
            var user = admin ? FindAdmin(userName) : Find(userName);
            if (user == null || password == null || user.Password != password)
            {
                return null;
            }

            var issued = new IssuedToken(NewSecret(), user.UserName, admin, DateTimeOffset.UtcNow + TokenLifetime);
            tokens[issued.Token] = issued;
            return issued;
        }

        /// <summary>The live token with that text, or null (unknown, expired or revoked).</summary>
        public IssuedToken Validate(string token)
        {
            if (token == null || !tokens.TryGetValue(token, out var issued))
            {
                return null;
            }

            if (issued.Expires <= DateTimeOffset.UtcNow)
            {
                tokens.TryRemove(token, out _);
                return null;
            }

            return issued;
        }

        public void Revoke(string token)
        {
            if (token != null)
            {
                tokens.TryRemove(token, out _);
            }
        }

        /// <summary>A one-time code that signs the website in as the user (for authorized links).</summary>
        public string NewWebCode(string userName)
        {
            var code = new IssuedToken(NewSecret(), userName, false, DateTimeOffset.UtcNow.AddMinutes(5));
            webCodes[code.Token] = code;
            return code.Token;
        }

        /// <summary>The user of a one-time code; the code is used up.</summary>
        public string RedeemWebCode(string code)
        {
            if (code != null && webCodes.TryRemove(code, out var issued) && issued.Expires > DateTimeOffset.UtcNow)
            {
                return issued.UserName;
            }

            return null;
        }

        private static string NewSecret()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }
    }

    public class IssuedToken
    {
        public IssuedToken(string token, string userName, bool isAdmin, DateTimeOffset expires)
        {
            Token = token;
            UserName = userName;
            IsAdmin = isAdmin;
            Expires = expires;
        }

        public string Token { get; }

        public string UserName { get; }

        public bool IsAdmin { get; }

        public DateTimeOffset Expires { get; }
    }

    /// <summary>
    /// Who is asking: the signed-in shopper or content administrator of a request.
    /// </summary>
    public static class Auth
    {
        public const string SessionCookieName = "commerce_session";

        /// <summary>The signed-in shopper's user name; null when the request carries no valid shopper token.</summary>
        public static string UserName(HttpContext context)
        {
            var issued = Issued(context);
            return issued != null && !issued.IsAdmin ? issued.UserName : null;
        }

        /// <summary>The content administrator's user name; null when the request carries no valid admin token.</summary>
        public static string AdminName(HttpContext context)
        {
            var issued = Issued(context);
            return issued != null && issued.IsAdmin ? issued.UserName : null;
        }

        /// <summary>
        /// Key of the visitor's session: "user:NAME" when signed in, otherwise the anonymous
        /// session cookie (issued here when the request has none).
        /// </summary>
        public static string SessionKey(HttpContext context)
        {
            var userName = UserName(context);
            if (userName != null)
            {
                return "user:" + userName.ToLowerInvariant();
            }

            if (context.Items.TryGetValue(SessionCookieName, out var issuedKey))
            {
                return (string)issuedKey;
            }

            if (!context.Request.Cookies.TryGetValue(SessionCookieName, out var cookie) || string.IsNullOrEmpty(cookie))
            {
                cookie = Guid.NewGuid().ToString("N");
                context.Response.Cookies.Append(SessionCookieName, cookie, new CookieOptions { Path = "/", HttpOnly = true });
            }

            var key = "anonymous:" + cookie;
            context.Items[SessionCookieName] = key;
            return key;
        }

        /// <summary>The bearer token text of the request, or null.</summary>
        public static string BearerToken(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        private static IssuedToken Issued(HttpContext context)
        {
            var token = BearerToken(context);
            return token == null ? null : context.RequestServices.GetRequiredService<UserStore>().Validate(token);
        }
    }

    public static class AuthEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new UserStore(Json.Load<AuthSeed>(seedDirectory, "auth.json")));
        }

        public static void Map(WebApplication app)
        {
            MapTokenRoutes(app, "/api/v1/authentication/token", admin: false);
            MapTokenRoutes(app, "/api/v1/admin/authentication/token", admin: true);

            // The store would e-mail a reset link; it answers alike whether or not the user exists.
            app.MapPost("/api/v1/accounts/resetpassword", async (HttpRequest request) => await ResetPassword(request));
            app.MapPost("/api/v1/admin/accounts/resetpassword", async (HttpRequest request) => await ResetPassword(request));

            // Target of the authorized links (IWebsiteService.GetAuthorizedURL): signs the web page
            // in and goes on to the page asked for.
            app.MapGet("/account/signinwithcode", (HttpRequest request, UserStore store) =>
            {
                var userName = store.RedeemWebCode(request.Query["code"]);
                var returnUrl = request.Query["returnUrl"].ToString();
                if (string.IsNullOrEmpty(returnUrl) || !returnUrl.StartsWith("/", StringComparison.Ordinal))
                {
                    returnUrl = "/";
                }

                return userName == null ? Results.BadRequest(new { message = "The sign-in link has expired." }) : Results.Redirect(returnUrl);
            });
        }

        private static void MapTokenRoutes(WebApplication app, string route, bool admin)
        {
            app.MapPost(route, async (HttpRequest request, UserStore store) =>
            {
                var body = await Json.Read<AuthenticationService.TokenRequest>(request);
                if (string.IsNullOrWhiteSpace(body?.UserName) || string.IsNullOrEmpty(body.Password))
                {
                    return Results.BadRequest(new { message = "User name and password are required." });
                }

                var issued = store.SignIn(body.UserName.Trim(), body.Password, admin);
                if (issued == null)
                {
                    return Results.BadRequest(new { message = "Incorrect user name or password." });
                }

                if (!admin)
                {
                    request.HttpContext.RequestServices.GetRequiredService<SessionStore>().CarryOverLanguage(request.HttpContext, issued.UserName);
                }

                return Json.Ok(new AuthenticationService.TokenResult
                {
                    AccessToken = issued.Token,
                    ExpiresIn = (int)(issued.Expires - DateTimeOffset.UtcNow).TotalSeconds,
                    UserName = issued.UserName
                });
            });

            app.MapGet(route, (HttpContext context, UserStore store) =>
            {
                var issued = store.Validate(Auth.BearerToken(context));
                if (issued == null || issued.IsAdmin != admin)
                {
                    return Results.Unauthorized();
                }

                return Json.Ok(new AuthenticationService.TokenResult
                {
                    AccessToken = issued.Token,
                    ExpiresIn = (int)(issued.Expires - DateTimeOffset.UtcNow).TotalSeconds,
                    UserName = issued.UserName
                });
            });

            app.MapDelete(route, (HttpContext context, UserStore store) =>
            {
                var issued = store.Validate(Auth.BearerToken(context));
                if (issued != null && issued.IsAdmin == admin)
                {
                    store.Revoke(issued.Token);
                }

                return Results.NoContent();
            });
        }

        private static async Task<IResult> ResetPassword(HttpRequest request)
        {
            var body = await Json.Read<AuthenticationService.ResetPasswordRequest>(request);
            if (string.IsNullOrWhiteSpace(body?.UserName))
            {
                return Results.BadRequest(new { message = "User name is required." });
            }

            return Results.NoContent();
        }
    }
}
