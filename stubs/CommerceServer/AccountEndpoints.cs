// Customer accounts area of the CommerceServer stand-in: the bill-tos (customers) with their
// ship-tos, the signed-in user's account, and new ship-tos.
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace CommerceServer
{
    /// <summary>
    /// A customer: the bill-to, its ship-tos and the number of the sales rep who looks after it.
    /// </summary>
    public class CustomerRecord
    {
        public string SalespersonNumber { get; set; }

        public BillTo BillTo { get; set; }

        public List<ShipTo> ShipTos { get; set; } = new List<ShipTo>();
    }

    public class AccountSeed
    {
        public List<CustomerRecord> Customers { get; set; } = new List<CustomerRecord>();
    }

    /// <summary>
    /// The customers from seed/account.json. Lookups answer copies, so callers may change them.
    /// </summary>
    public class CustomerStore
    {
        private readonly object gate = new object();

        public CustomerStore(AccountSeed seed)
        {
            All = seed?.Customers ?? new List<CustomerRecord>();
        }

        public List<CustomerRecord> All { get; }

        /// <summary>The bill-tos the user may buy for: their own, or a sales rep's customers.</summary>
        public List<BillTo> BillTosFor(UserRecord user)
        {
            if (user == null)
            {
                return new List<BillTo>();
            }

            lock (gate)
            {
                return All
                    .Where(c => (user.IsSalesPerson && !string.IsNullOrEmpty(user.SalespersonNumber) && c.SalespersonNumber == user.SalespersonNumber)
                        || (user.BillToIds ?? new List<string>()).Any(id => SameId(id, c.BillTo.Id)))
                    .Select(c => Copy(c.BillTo))
                    .ToList();
            }
        }

        public bool CanUse(UserRecord user, string billToId)
        {
            return BillTosFor(user).Any(b => SameId(b.Id, billToId));
        }

        public BillTo FindBillTo(string billToId)
        {
            lock (gate)
            {
                return Copy(All.FirstOrDefault(c => SameId(c.BillTo.Id, billToId))?.BillTo);
            }
        }

        public List<ShipTo> ShipTosOf(string billToId)
        {
            lock (gate)
            {
                return All.FirstOrDefault(c => SameId(c.BillTo.Id, billToId))?.ShipTos.Select(Copy).ToList() ?? new List<ShipTo>();
            }
        }

        public ShipTo FindShipTo(string billToId, string shipToId)
        {
            return ShipTosOf(billToId).FirstOrDefault(s => SameId(s.Id, shipToId));
        }

        /// <summary>The bill-to's default ship-to (else its first); null when it has none.</summary>
        public ShipTo DefaultShipTo(string billToId)
        {
            var shipTos = ShipTosOf(billToId);
            return shipTos.FirstOrDefault(s => s.IsDefault) ?? shipTos.FirstOrDefault();
        }

        /// <summary>Adds a ship-to to the bill-to, with a new id and the next sequence number.</summary>
        public ShipTo AddShipTo(string billToId, ShipTo shipTo)
        {
            lock (gate)
            {
                var customer = All.FirstOrDefault(c => SameId(c.BillTo.Id, billToId));
                if (customer == null)
                {
                    return null;
                }

                var added = Copy(shipTo);
                added.Id = Guid.NewGuid().ToString();
                added.IsNew = false;
                added.IsDefault = false;
                added.CustomerNumber = customer.BillTo.CustomerNumber;
                added.CustomerSequence = (customer.ShipTos.Count + 1).ToString("000");
                added.CustomerName = string.IsNullOrWhiteSpace(added.CompanyName) ? customer.BillTo.CustomerName : added.CompanyName;
                customer.ShipTos.Add(added);
                return Copy(added);
            }
        }

        /// <summary>Ids are GUID text: compared ignoring case.</summary>
        public static bool SameId(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether any of the texts contains the filter (ignoring case); an empty filter matches all.</summary>
        public static bool Matches(string filter, params string[] texts)
        {
            return string.IsNullOrWhiteSpace(filter) || texts.Any(t => t != null && t.IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal static T Copy<T>(T value) where T : class
        {
            return value == null ? null : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }

    public static class AccountEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new CustomerStore(Json.Load<AccountSeed>(seedDirectory, "account.json")));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/accounts/current", (HttpContext context, UserStore users) =>
            {
                var user = users.Find(Auth.UserName(context));
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                return Json.Ok(new Account
                {
                    Id = StableId(user.UserName),
                    UserName = user.UserName,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Email = user.Email,
                    IsSalesPerson = user.IsSalesPerson
                });
            });

            // filter: text in the customer number, name, company, address, city or postal code.
            app.MapGet("/api/v1/billtos", (HttpContext context, UserStore users, CustomerStore customers) =>
            {
                var user = users.Find(Auth.UserName(context));
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var query = context.Request.Query;
                var filter = query["filter"].ToString();
                var billTos = customers.BillTosFor(user)
                    .Where(b => CustomerStore.Matches(filter, b.CustomerNumber, b.CustomerName, b.CompanyName, b.Address1, b.City, b.PostalCode))
                    .OrderBy(b => b.CustomerNumber)
                    .ToList();
                var page = QueryValues.Page(billTos, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 20), out var pagination);
                return Json.Ok(new BillToCollectionModel { BillTos = page, Pagination = pagination });
            });

            app.MapGet("/api/v1/billtos/{billToId}/shiptos", (string billToId, HttpContext context, UserStore users, CustomerStore customers, SessionStore sessions) =>
            {
                var user = users.Find(Auth.UserName(context));
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var id = string.Equals(billToId, "current", StringComparison.OrdinalIgnoreCase) ? sessions.Current(context).BillTo?.Id : billToId;
                if (id == null || !customers.CanUse(user, id))
                {
                    return Results.NotFound(new { message = "Bill-to not found." });
                }

                var filter = context.Request.Query["filter"].ToString();
                var shipTos = customers.ShipTosOf(id)
                    .Where(s => CustomerStore.Matches(filter, s.CustomerSequence, s.Label, s.CompanyName, s.Address1, s.City, s.PostalCode))
                    .ToList();
                var page = QueryValues.Page(shipTos, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 20), out var pagination);
                return Json.Ok(new ShipToCollectionModel { ShipTos = page, Pagination = pagination });
            });

            app.MapPost("/api/v1/billtos/{billToId}/shiptos", async (string billToId, HttpContext context, UserStore users, CustomerStore customers, SessionStore sessions) =>
            {
                var user = users.Find(Auth.UserName(context));
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var id = billToId;
                if (string.Equals(billToId, "current", StringComparison.OrdinalIgnoreCase))
                {
                    id = sessions.Current(context).BillTo?.Id;
                    if (id == null)
                    {
                        return Results.BadRequest(new { message = "No bill-to is selected." });
                    }
                }

                if (!customers.CanUse(user, id))
                {
                    return Results.NotFound(new { message = "Bill-to not found." });
                }

                var shipTo = await Json.Read<ShipTo>(context.Request);
                if (shipTo == null || string.IsNullOrWhiteSpace(shipTo.Address1) || string.IsNullOrWhiteSpace(shipTo.City))
                {
                    return Results.BadRequest(new { message = "Address and city are required." });
                }

                return Json.Ok(customers.AddShipTo(id, shipTo));
            });
        }

        /// <summary>A fixed id made from a name (so an account keeps its id between runs).</summary>
        internal static Guid StableId(string name)
        {
            var bytes = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes((name ?? string.Empty).ToLowerInvariant()));
            return new Guid(bytes);
        }
    }
}
