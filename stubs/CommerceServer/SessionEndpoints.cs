// Session area of the CommerceServer stand-in: each visitor's session (signed-in user, bill-to,
// ship-to, fulfillment method, pick-up warehouse, language), kept per user or per anonymous
// session cookie.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// One visitor's session. UserName is null for an anonymous visitor.
    /// </summary>
    public class SessionState
    {
        public string Key { get; set; }

        public string UserName { get; set; }

        public BillTo BillTo { get; set; }

        public ShipTo ShipTo { get; set; }

        /// <summary>"Ship" or "PickUp".</summary>
        public string FulfillmentMethod { get; set; } = "Ship";

        public Warehouse PickUpWarehouse { get; set; }

        public string LanguageCode { get; set; }
    }

    /// <summary>
    /// The sessions, by Auth.SessionKey. A signed-in user's session starts on their default
    /// bill-to/ship-to; signing in carries over the language chosen before.
    /// </summary>
    public class SessionStore
    {
        private readonly ConcurrentDictionary<string, SessionState> sessions = new ConcurrentDictionary<string, SessionState>();
        private readonly UserStore users;
        private readonly CustomerStore customers;
        private readonly WebsiteStore website;

        public SessionStore(UserStore users, CustomerStore customers, WebsiteStore website)
        {
            this.users = users;
            this.customers = customers;
            this.website = website;
        }

        /// <summary>The session of the request's visitor (created on first use).</summary>
        public SessionState Current(HttpContext context)
        {
            var key = Auth.SessionKey(context);
            if (sessions.TryGetValue(key, out var state))
            {
                return state;
            }

            return sessions.GetOrAdd(key, k => NewSession(k, Auth.UserName(context), null));
        }

        /// <summary>
        /// At sign-in: the language the visitor chose while anonymous (the request's session
        /// cookie) becomes the user's session language.
        /// </summary>
        public void CarryOverLanguage(HttpContext context, string userName)
        {
            if (context.Request.Cookies.TryGetValue(Auth.SessionCookieName, out var cookie) &&
                sessions.TryGetValue("anonymous:" + cookie, out var anonymous) &&
                anonymous.LanguageCode != null)
            {
                ForUser(userName).LanguageCode = anonymous.LanguageCode;
            }
        }

        /// <summary>The session of a signed-in user (created on first use).</summary>
        public SessionState ForUser(string userName)
        {
            var key = "user:" + (userName ?? string.Empty).ToLowerInvariant();
            return sessions.GetOrAdd(key, k => NewSession(k, users.Find(userName)?.UserName, null));
        }

        /// <summary>The session as the API answers it.</summary>
        public Session ToModel(SessionState state)
        {
            var user = users.Find(state.UserName);
            return new Session
            {
                IsAuthenticated = user != null,
                UserName = user?.UserName,
                FirstName = user?.FirstName,
                LastName = user?.LastName,
                Email = user?.Email,
                IsSalesPerson = user?.IsSalesPerson ?? false,
                BillTo = state.BillTo,
                ShipTo = state.ShipTo,
                FulfillmentMethod = state.FulfillmentMethod,
                PickUpWarehouse = state.PickUpWarehouse,
                Language = website.FindLanguage(null, state.LanguageCode) ?? website.DefaultLanguage
            };
        }

        private SessionState NewSession(string key, string userName, string languageCode)
        {
            var state = new SessionState
            {
                Key = key,
                UserName = userName,
                LanguageCode = languageCode ?? website.DefaultLanguage?.LanguageCode
            };
            var user = users.Find(userName);
            if (user?.DefaultBillToId != null && customers.CanUse(user, user.DefaultBillToId))
            {
                state.BillTo = customers.FindBillTo(user.DefaultBillToId);
                state.ShipTo = customers.FindShipTo(state.BillTo.Id, user.DefaultShipToId) ?? customers.DefaultShipTo(state.BillTo.Id);
            }

            return state;
        }
    }

    public static class SessionEndpoints
    {
        private static readonly string[] FulfillmentMethods = { "Ship", "PickUp", "Delivery" };

        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton<SessionStore>();
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/sessions/current", (HttpContext context, SessionStore sessions) =>
            {
                return Json.Ok(sessions.ToModel(sessions.Current(context)));
            });

            // Changes what the body names: Language (by Id or LanguageCode), FulfillmentMethod,
            // PickUpWarehouse (by Id), BillTo and ShipTo (by Id; signed-in users only; a null ShipTo
            // keeps the current one). A new bill-to
            // without a ship-to takes the bill-to's default ship-to.
            app.MapMethods("/api/v1/sessions/current", new[] { "PATCH" }, async (HttpContext context, SessionStore sessions, UserStore users, CustomerStore customers, WebsiteStore website) =>
            {
                var patch = await Json.Read<Session>(context.Request);
                if (patch == null)
                {
                    return Results.BadRequest(new { message = "The session is required." });
                }

                Warehouse pickUpWarehouse = null;
                if (patch.PickUpWarehouse != null)
                {
                    pickUpWarehouse = context.RequestServices.GetRequiredService<CatalogStore>().FindWarehouse(patch.PickUpWarehouse.Id);
                    if (pickUpWarehouse == null)
                    {
                        return Results.BadRequest(new { message = "Unknown pick-up warehouse." });
                    }
                }

                var state = sessions.Current(context);
                var user = users.Find(state.UserName);
                lock (state)
                {
                    string languageCode = state.LanguageCode;
                    if (patch.Language != null)
                    {
                        var language = website.FindLanguage(patch.Language.Id, patch.Language.LanguageCode);
                        if (language == null)
                        {
                            return Results.BadRequest(new { message = "Unknown language." });
                        }

                        languageCode = language.LanguageCode;
                    }

                    var fulfillmentMethod = state.FulfillmentMethod;
                    if (!string.IsNullOrEmpty(patch.FulfillmentMethod))
                    {
                        fulfillmentMethod = FulfillmentMethods.FirstOrDefault(f => string.Equals(f, patch.FulfillmentMethod, StringComparison.OrdinalIgnoreCase));
                        if (fulfillmentMethod == null)
                        {
                            return Results.BadRequest(new { message = "Unknown fulfillment method." });
                        }
                    }

                    var billTo = state.BillTo;
                    var shipTo = state.ShipTo;
                    if (!string.IsNullOrEmpty(patch.BillTo?.Id) && !CustomerStore.SameId(patch.BillTo.Id, state.BillTo?.Id))
                    {
                        if (user == null || !customers.CanUse(user, patch.BillTo.Id))
                        {
                            return Results.BadRequest(new { message = "The bill-to cannot be used by this user." });
                        }

                        billTo = customers.FindBillTo(patch.BillTo.Id);
                        shipTo = customers.DefaultShipTo(billTo.Id);
                    }

                    if (!string.IsNullOrEmpty(patch.ShipTo?.Id) && !CustomerStore.SameId(patch.ShipTo.Id, shipTo?.Id))
                    {
                        var found = billTo == null ? null : customers.FindShipTo(billTo.Id, patch.ShipTo.Id);
                        if (found == null)
                        {
                            return Results.BadRequest(new { message = "The ship-to does not belong to the bill-to." });
                        }

                        shipTo = found;
                    }

                    state.LanguageCode = languageCode;
                    state.FulfillmentMethod = fulfillmentMethod;
                    state.BillTo = billTo;
                    state.ShipTo = shipTo;
                    if (pickUpWarehouse != null)
                    {
                        state.PickUpWarehouse = pickUpWarehouse;
                    }
                }

                return Json.Ok(sessions.ToModel(state));
            });
        }
    }
}
