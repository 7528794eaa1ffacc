// Website area of the CommerceServer stand-in: the website and its mobile look, languages,
// site messages and interface translations (per language), cross-sells, and authorized links.
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    public class WebsiteSeed
    {
        public Website Website { get; set; }

        public List<Language> Languages { get; set; } = new List<Language>();

        public List<SiteMessage> SiteMessages { get; set; } = new List<SiteMessage>();

        public List<TranslationDictionary> Translations { get; set; } = new List<TranslationDictionary>();

        /// <summary>Product numbers (catalog ERP numbers) of the website's cross-sells.</summary>
        public List<string> CrossSellProductNumbers { get; set; } = new List<string>();
    }

    /// <summary>
    /// The website data from seed/website.json. A site message or translation missing in a
    /// language falls back to the default language's.
    /// </summary>
    public class WebsiteStore
    {
        public WebsiteStore(WebsiteSeed seed)
        {
            Seed = seed ?? new WebsiteSeed();
            Seed.Languages ??= new List<Language>();
            Seed.SiteMessages ??= new List<SiteMessage>();
            Seed.Translations ??= new List<TranslationDictionary>();
            Seed.CrossSellProductNumbers ??= new List<string>();
        }

        public WebsiteSeed Seed { get; }

        public Website Website => Seed.Website;

        public Language DefaultLanguage => Seed.Languages.FirstOrDefault(l => l.IsDefault) ?? Seed.Languages.FirstOrDefault();

        /// <summary>A language by id or (when the id is empty) by code; null when unknown.</summary>
        public Language FindLanguage(string id, string languageCode)
        {
            if (!string.IsNullOrEmpty(id))
            {
                return Seed.Languages.FirstOrDefault(l => string.Equals(l.Id, id, StringComparison.OrdinalIgnoreCase));
            }

            return Seed.Languages.FirstOrDefault(l => string.Equals(l.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase));
        }

        public List<SiteMessage> SiteMessages(string languageCode)
        {
            var defaultCode = DefaultLanguage?.LanguageCode;
            return Seed.SiteMessages
                .GroupBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.FirstOrDefault(m => Same(m.LanguageCode, languageCode)) ?? g.FirstOrDefault(m => Same(m.LanguageCode, defaultCode)))
                .Where(m => m != null)
                .ToList();
        }

        /// <summary>The translations of the keywords into the language (only those it has).</summary>
        public List<TranslationDictionary> Translate(string languageCode, IEnumerable<string> keywords)
        {
            var wanted = new HashSet<string>(keywords, StringComparer.Ordinal);
            return Seed.Translations
                .Where(t => Same(t.LanguageCode, languageCode) && wanted.Contains(t.Keyword))
                .ToList();
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public static class WebsiteEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new WebsiteStore(Json.Load<WebsiteSeed>(seedDirectory, "website.json")));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/websites/current", (WebsiteStore website) => Json.Ok(website.Website));

            app.MapGet("/api/v1/websites/current/languages", (WebsiteStore website) =>
                Json.Ok(new LanguageCollectionModel { Languages = website.Seed.Languages }));

            app.MapGet("/api/v1/websites/current/crosssells", (HttpContext context, WebsiteStore website) =>
            {
                var catalog = context.RequestServices.GetRequiredService<CatalogStore>();
                var products = website.Seed.CrossSellProductNumbers
                    .Select(catalog.FindProductByNumber)
                    .Where(p => p != null)
                    .ToList();
                return Json.Ok(new GetWebsiteCrosssellsResult { Products = products });
            });

            // In the language of the visitor's session.
            app.MapGet("/api/v1/sitemessages", (HttpContext context, WebsiteStore website, SessionStore sessions) =>
            {
                var languageCode = sessions.Current(context).LanguageCode;
                return Json.Ok(new SiteMessageCollectionModel { SiteMessages = website.SiteMessages(languageCode) });
            });

            // keywords: comma-separated English interface texts; languageCode: the language wanted.
            app.MapGet("/api/v1/translationdictionaries", (HttpRequest request, WebsiteStore website) =>
            {
                var languageCode = request.Query["languageCode"].ToString();
                var keywords = request.Query["keywords"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                return Json.Ok(new TranslationDictionaryCollectionModel { TranslationDictionaries = website.Translate(languageCode, keywords) });
            });

            // An absolute link to a website page; for a signed-in shopper it goes through a one-time
            // sign-in code so the page opens signed in.
            app.MapPost("/api/v1/websites/current/authorizedurl", async (HttpContext context, UserStore users) =>
            {
                var body = await Json.Read<WebsiteService.AuthorizedUrlModel>(context.Request);
                var path = string.IsNullOrWhiteSpace(body?.Path) ? "/" : body.Path.Trim();
                if (!path.StartsWith("/", StringComparison.Ordinal))
                {
                    path = "/" + path;
                }

                var root = $"{context.Request.Scheme}://{context.Request.Host}";
                var userName = Auth.UserName(context);
                var url = userName == null
                    ? root + path
                    : $"{root}/account/signinwithcode?code={users.NewWebCode(userName)}&returnUrl={Uri.EscapeDataString(path)}";
                return Json.Ok(new WebsiteService.AuthorizedUrlModel { Path = path, Url = url });
            });
        }
    }
}
