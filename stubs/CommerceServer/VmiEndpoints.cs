// VMI area of the CommerceServer stand-in: VMI locations at customers, their bins of products with
// counts, notes, and orders made from a location's bins.
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// seed/vmi.json: the locations (with the users who work at each; none listed: everyone),
    /// their bins (products named by ERP number) and notes.
    /// </summary>
    public class VmiSeed
    {
        public List<VmiLocationRecord> Locations { get; set; } = new List<VmiLocationRecord>();

        public List<VmiBinRecord> Bins { get; set; } = new List<VmiBinRecord>();

        public List<VmiNoteModel> Notes { get; set; } = new List<VmiNoteModel>();
    }

    public class VmiLocationRecord : VmiLocationModel
    {
        public List<string> Users { get; set; } = new List<string>();
    }

    public class VmiBinRecord : VmiBinModel
    {
        public string ErpNumber { get; set; }
    }

    /// <summary>
    /// The VMI locations, bins, counts and notes.
    /// </summary>
    public class VmiStore
    {
        private readonly object gate = new object();
        private readonly ProductLookup products;
        private readonly UserLookup users;
        /// <summary>
        /// Saved counts are only added to this list in process memory, and the seeded bins are
        /// changed in place, so every count and order date is lost when the process ends; the real
        /// server keeps them in its database.
        /// </summary>
        private readonly List<VmiCountModel> counts = new List<VmiCountModel>();

        public VmiStore(VmiSeed seed, ProductLookup products, UserLookup users)
        {
            this.products = products;
            this.users = users;
            Locations = seed?.Locations ?? new List<VmiLocationRecord>();
            Bins = seed?.Bins ?? new List<VmiBinRecord>();
            Notes = seed?.Notes ?? new List<VmiNoteModel>();
            foreach (var bin in Bins.Where(o => o.ProductId == null && !string.IsNullOrEmpty(o.ErpNumber)))
            {
                bin.ProductId = products.FindByNumber(bin.ErpNumber)?.Id;
            }
        }

        public List<VmiLocationRecord> Locations { get; }

        public List<VmiBinRecord> Bins { get; }

        public List<VmiNoteModel> Notes { get; }

        public List<VmiLocationModel> GetLocations(string userName, bool withCustomer)
        {
            lock (gate)
            {
                return Visible(userName).OrderBy(o => o.Name).Select(o => ToLocation(o, withCustomer)).ToList();
            }
        }

        /// <summary>Saves a location's note; null when the location is not the user's.</summary>
        public VmiLocationModel SaveLocation(string userName, Guid id, VmiLocationModel body)
        {
            lock (gate)
            {
                var location = Visible(userName).FirstOrDefault(o => o.Id == id);
                if (location == null)
                {
                    return null;
                }

                location.Note = body?.Note;
                return ToLocation(location, true);
            }
        }

        /// <summary>
        /// Bins of a location: searchCriteria must equal the bin or product number, filter may be
        /// part of the bin number, product number or description. Null when the location is not the user's.
        /// </summary>
        public List<VmiBinModel> GetBins(string userName, Guid locationId, string searchCriteria, string filter, bool withProduct)
        {
            lock (gate)
            {
                if (!Visible(userName).Any(o => o.Id == locationId))
                {
                    return null;
                }

                return Bins.Where(o => o.VmiLocationId == locationId)
                    .Select(o => new { bin = o, product = o.ProductId.HasValue ? products.Find(o.ProductId.Value) : null })
                    .Where(o => string.IsNullOrEmpty(searchCriteria)
                                || string.Equals(o.bin.BinNumber, searchCriteria, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(o.product?.ERPNumber, searchCriteria, StringComparison.OrdinalIgnoreCase))
                    .Where(o => string.IsNullOrEmpty(filter)
                                || Contains(o.bin.BinNumber, filter)
                                || Contains(o.product?.ERPNumber, filter)
                                || Contains(o.product?.ShortDescription, filter))
                    .OrderBy(o => o.bin.BinNumber)
                    .Select(o => ToBin(o.bin, withProduct, userName))
                    .ToList();
            }
        }

        public VmiBinModel GetBin(string userName, Guid locationId, Guid binId)
        {
            lock (gate)
            {
                var bin = Visible(userName).Any(o => o.Id == locationId) ? Bins.FirstOrDefault(o => o.VmiLocationId == locationId && o.Id == binId) : null;
                return bin == null ? null : ToBin(bin, true, userName);
            }
        }

        /// <summary>Records a count of a bin: the last count becomes the previous one. Null and a message when refused.</summary>
        public VmiCountModel SaveCount(string userName, Guid locationId, Guid binId, VmiCountModel body, out string error)
        {
            lock (gate)
            {
                error = null;
                var bin = Visible(userName).Any(o => o.Id == locationId) ? Bins.FirstOrDefault(o => o.VmiLocationId == locationId && o.Id == binId) : null;
                if (bin == null)
                {
                    error = "Bin not found.";
                    return null;
                }

                if (body == null || body.Count < 0)
                {
                    error = "The count cannot be negative.";
                    return null;
                }

                if (body.ProductId.HasValue && body.ProductId != bin.ProductId)
                {
                    error = $"Bin {bin.BinNumber} does not hold that product.";
                    return null;
                }

                var now = DateTimeOffset.Now;
                bin.PreviousCountQty = bin.LastCountQty;
                bin.PreviousCountDate = bin.LastCountDate;
                bin.LastCountQty = body.Count;
                bin.LastCountDate = now;
                bin.LastCountUserName = users.DisplayName(userName);
                var count = new VmiCountModel
                {
                    Id = Guid.NewGuid(),
                    VmiBinId = bin.Id,
                    ProductId = bin.ProductId,
                    Count = body.Count,
                    CreatedBy = userName,
                    CreatedOn = now
                };
                counts.Add(count);
                return count;
            }
        }

        public List<VmiNoteModel> GetNotes(string userName, Guid locationId)
        {
            lock (gate)
            {
                if (!Visible(userName).Any(o => o.Id == locationId))
                {
                    return null;
                }

                return Notes.Where(o => o.VmiLocationId == locationId).OrderByDescending(o => o.CreatedOn).ToList();
            }
        }

        /// <summary>
        /// Lines for an order from a location's bins: each product must be in one of its bins.
        /// Null and a message when refused; the bins ordered from get today's order date.
        /// </summary>
        public List<CartLine> OrderLines(string userName, Guid locationId, IList<AddCartLine> lines, out string error)
        {
            lock (gate)
            {
                error = null;
                if (!Visible(userName).Any(o => o.Id == locationId))
                {
                    error = "VMI location not found.";
                    return null;
                }

                if (lines == null || lines.Count == 0)
                {
                    error = "There is nothing to order.";
                    return null;
                }

                var result = new List<CartLine>();
                var ordered = new List<VmiBinRecord>();
                foreach (var line in lines)
                {
                    var bin = Bins.FirstOrDefault(o => o.VmiLocationId == locationId && o.ProductId.HasValue && o.ProductId == line?.ProductId);
                    var product = bin == null ? null : products.Find(bin.ProductId.Value);
                    if (product == null)
                    {
                        error = "A product ordered is not in a bin at this location.";
                        return null;
                    }

                    if (line.QtyOrdered <= 0)
                    {
                        error = $"The quantity of {product.ERPNumber} must be above zero.";
                        return null;
                    }

                    result.Add(products.ToCartLine(product, line.QtyOrdered, line.UnitOfMeasure, line.Notes));
                    ordered.Add(bin);
                }

                ordered.ForEach(o => o.LastOrderDate = DateTimeOffset.Now);
                return result;
            }
        }

        private IEnumerable<VmiLocationRecord> Visible(string userName)
        {
            return Locations.Where(o => o.Users == null || o.Users.Count == 0 || o.Users.Contains(userName));
        }

        private static bool Contains(string text, string part)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static VmiLocationModel ToLocation(VmiLocationRecord location, bool withCustomer)
        {
            return new VmiLocationModel
            {
                Id = location.Id,
                Name = location.Name,
                Note = location.Note,
                CustomerId = location.CustomerId,
                Customer = withCustomer ? location.Customer : null
            };
        }

        private VmiBinModel ToBin(VmiBinRecord bin, bool withProduct, string userName)
        {
            return new VmiBinModel
            {
                Id = bin.Id,
                VmiLocationId = bin.VmiLocationId,
                BinNumber = bin.BinNumber,
                ProductId = bin.ProductId,
                Product = withProduct && bin.ProductId.HasValue ? products.Find(bin.ProductId.Value) : null,
                MinimumQty = bin.MinimumQty,
                MaximumQty = bin.MaximumQty,
                LastCountQty = bin.LastCountQty,
                LastCountDate = bin.LastCountDate,
                LastCountUserName = bin.LastCountUserName,
                PreviousCountQty = bin.PreviousCountQty,
                PreviousCountDate = bin.PreviousCountDate,
                LastOrderDate = bin.LastOrderDate
            };
        }
    }

    public static class VmiEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            var seed = Json.Load<VmiSeed>(seedDirectory, "vmi.json");
            services.AddSingleton(provider => new VmiStore(seed, provider.GetRequiredService<ProductLookup>(), provider.GetRequiredService<UserLookup>()));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/vmilocations", (HttpContext context, VmiStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var withCustomer = QueryValues.List(context.Request, "expand").Contains("customer", StringComparer.OrdinalIgnoreCase);
                var locations = store.GetLocations(user, withCustomer);
                var page = QueryValues.Page(locations, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 16), out var pagination);
                return Json.Ok(new GetVmiLocationResult { VmiLocations = page, Pagination = pagination });
            });

            app.MapPatch("/api/v1/vmilocations/{id:guid}", async (HttpContext context, Guid id, VmiStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var location = store.SaveLocation(user, id, await Json.Read<VmiLocationModel>(context.Request));
                return location == null ? Results.NotFound(new { message = "VMI location not found." }) : Json.Ok(location);
            });

            app.MapGet("/api/v1/vmilocations/{id:guid}/bins", (HttpContext context, Guid id, VmiStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var withProduct = QueryValues.List(context.Request, "expand").Contains("product", StringComparer.OrdinalIgnoreCase);
                var bins = store.GetBins(user, id, QueryValues.Text(context.Request, "searchCriteria"), QueryValues.Text(context.Request, "filter"), withProduct);
                if (bins == null)
                {
                    return Results.NotFound(new { message = "VMI location not found." });
                }

                var page = QueryValues.Page(bins, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 16), out var pagination);
                return Json.Ok(new GetVmiBinResult { VmiBins = page, Pagination = pagination });
            });

            app.MapGet("/api/v1/vmilocations/{id:guid}/bins/{binId:guid}", (HttpContext context, Guid id, Guid binId, VmiStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var bin = store.GetBin(user, id, binId);
                return bin == null ? Results.NotFound(new { message = "Bin not found." }) : Json.Ok(bin);
            });

            app.MapPost("/api/v1/vmilocations/{id:guid}/bins/{binId:guid}/counts", async (HttpContext context, Guid id, Guid binId, VmiStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var count = store.SaveCount(user, id, binId, await Json.Read<VmiCountModel>(context.Request), out var error);
                return count == null ? Results.BadRequest(new { message = error }) : Json.Ok(count);
            });

            app.MapGet("/api/v1/vmilocations/{id:guid}/notes", (HttpContext context, Guid id, VmiStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var notes = store.GetNotes(user, id);
                if (notes == null)
                {
                    return Results.NotFound(new { message = "VMI location not found." });
                }

                var page = QueryValues.Page(notes, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 16), out var pagination);
                return Json.Ok(new GetVmiNoteResult { VmiNotes = page, Pagination = pagination });
            });

            app.MapPost("/api/v1/vmilocations/{id:guid}/orders", async (HttpContext context, Guid id, VmiStore store, OrderStore orders) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var lines = store.OrderLines(user, id, await Json.Read<List<AddCartLine>>(context.Request), out var error);
                return lines == null ? Results.BadRequest(new { message = error }) : Json.Ok(orders.PlaceOrder(user, lines, id));
            });
        }
    }
}
