// Content area of the CommerceServer stand-in: the app's content-managed pages (shop, search,
// account, VMI). Each page is held by one of the two content servers the app knows (the mobile
// content server or the page content server) in a live version and, optionally, a preview version
// that only a content administrator's preview mode shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace CommerceServer
{
    /// <summary>
    /// One page of seed/content.json. Server is "mobile" (mobile content server: widgets listed
    /// directly) or "page" (page content server: page information with page widgets).
    /// </summary>
    public class ContentPage
    {
        public string Key { get; set; }

        public string Server { get; set; }

        public JObject Live { get; set; }

        public JObject Preview { get; set; }
    }

    public class ContentSeed
    {
        public List<ContentPage> Pages { get; set; }
    }

    /// <summary>
    /// The pages, and the content-mode signatures handed to content administrators.
    /// </summary>
    public class ContentStore
    {
        public const string MobileServer = "mobile";
        public const string PageServer = "page";
        public const string ModeCookieName = "cms_CurrentContentMode";
        public const string SignatureCookieName = "cms_CurrentContentModeSignature";

        private readonly Dictionary<string, ContentPage> pages;

        /// <summary>Signature to the mode it was issued for (true = preview).</summary>
        private readonly ConcurrentDictionary<string, bool> signatures = new ConcurrentDictionary<string, bool>();

        public ContentStore(ContentSeed seed)
        {
            pages = (seed?.Pages ?? new List<ContentPage>())
                .Where(o => !string.IsNullOrEmpty(o.Key))
                .ToDictionary(o => o.Key, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<ContentPage> Pages => pages.Values;

        /// <summary>
        /// The page as the given content server holds it: the preview version when asked for and
        /// there is one, else the live version; null when that server does not hold the page.
        /// </summary>
        public JObject Find(string key, string server, bool preview)
        {
            if (key == null || !pages.TryGetValue(key, out var page) || !string.Equals(page.Server, server, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return (JObject)((preview ? page.Preview : null) ?? page.Live)?.DeepClone();
        }

        /// <summary>
        /// Reads a requested mode ("viewing", "previewing" or "editing"); false when it is none of
        /// them.
        /// </summary>
        public static bool TryParseMode(string mode, out bool preview)
        {
            switch ((mode ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "viewing":
                    preview = false;
                    return true;
                case "previewing":
                case "editing":
                    preview = true;
                    return true;
                default:
                    preview = false;
                    return false;
            }
        }

        /// <summary>A new signature for the mode an administrator switched to.</summary>
        public string IssueSignature(bool preview)
        {
            var signature = Guid.NewGuid().ToString("N");
            signatures[signature] = preview;
            return signature;
        }

        /// <summary>
        /// Preview content is shown only when the request's mode cookie asks for it and carries a
        /// signature issued for a preview switch.
        /// </summary>
        public bool IsPreviewRequest(HttpRequest request)
        {
            var mode = request.Cookies[ModeCookieName];
            var signature = request.Cookies[SignatureCookieName];
            return TryParseMode(mode, out var preview)
                && preview
                && !string.IsNullOrEmpty(signature)
                && signatures.TryGetValue(signature, out var signedPreview)
                && signedPreview;
        }
    }

    public static class ContentEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new ContentStore(Json.Load<ContentSeed>(seedDirectory, "content.json")));
        }

        public static void Map(WebApplication app)
        {
            var store = app.Services.GetRequiredService<ContentStore>();

            // Mobile content server: the page JSON as stored.
            app.MapGet("/api/v1/mobilecontent/pages/{pageKey}", (string pageKey, HttpRequest request) =>
            {
                var page = store.Find(pageKey, ContentStore.MobileServer, store.IsPreviewRequest(request));
                return page == null ? NotFound(pageKey) : Json.Ok(page);
            });

            // Page content server: the page JSON with its status code.
            app.MapGet("/api/v1/content/pages/{pageKey}", (string pageKey, HttpRequest request) =>
            {
                var page = store.Find(pageKey, ContentStore.PageServer, store.IsPreviewRequest(request));
                if (page == null)
                {
                    return NotFound(pageKey);
                }

                page["statusCode"] = StatusCodes.Status200OK;
                return Json.Ok(page);
            });

            // Content-mode switch of each content server; the app posts it through the admin client.
            app.MapPost("/contentadmin/shell/switchtocontentmode", (HttpContext context) =>
                SwitchContentMode(store, context, context.Request.Query["contentmode"]));
            app.MapPost("/api/internal/contentAdmin/SwitchContentMode", (HttpContext context) =>
                SwitchContentMode(store, context, context.Request.Query["ContentMode"]));
        }

        private static IResult NotFound(string pageKey)
        {
            return Results.Json(new { statusCode = StatusCodes.Status404NotFound, message = $"This content server has no page '{pageKey}'." }, statusCode: StatusCodes.Status404NotFound);
        }

        /// <summary>
        /// Only a signed-in content administrator may switch. The answer sets the signature cookie
        /// the app then sends with its page requests, together with its own mode cookie.
        /// </summary>
        private static IResult SwitchContentMode(ContentStore store, HttpContext context, string mode)
        {
            if (string.IsNullOrEmpty(Auth.AdminName(context)))
            {
                return Results.Json(new { message = "Sign in as a content administrator to switch the content mode." }, statusCode: StatusCodes.Status401Unauthorized);
            }

            if (!ContentStore.TryParseMode(mode, out var preview))
            {
                return Results.BadRequest(new { message = $"Unknown content mode '{mode}'." });
            }

            var cookieOptions = new CookieOptions { Path = "/", HttpOnly = true };
            context.Response.Cookies.Append(ContentStore.SignatureCookieName, store.IssueSignature(preview), cookieOptions);
            context.Response.Cookies.Append(ContentStore.ModeCookieName, preview ? "Previewing" : "Viewing", cookieOptions);
            return Json.Ok(new { contentMode = preview ? "Previewing" : "Viewing" });
        }
    }
}
