// Wish list area of the CommerceServer stand-in: each user's lists and the lists shared with them,
// with lines priced from the catalog area's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// A wish list as kept by the server (seed/wishlists.json).
    /// </summary>
    public class WishListRecord
    {
        public Guid Id { get; set; }

        public string Owner { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>"Private", "IndividualUsers" (the users in SharedWith) or "AllCustomerUsers" (everyone).</summary>
        public string ShareOption { get; set; } = "Private";

        public List<string> SharedWith { get; set; } = new List<string>();

        public bool AllowEditingBySharedWithUsers { get; set; }

        public DateTimeOffset CreatedOn { get; set; }

        public DateTimeOffset UpdatedOn { get; set; }

        public string UpdatedBy { get; set; }

        public List<WishListLineRecord> Lines { get; set; } = new List<WishListLineRecord>();
    }

    /// <summary>
    /// A product on a wish list; the seed may name it by ERPNumber instead of ProductId.
    /// </summary>
    public class WishListLineRecord
    {
        public Guid Id { get; set; }

        public Guid ProductId { get; set; }

        public string ErpNumber { get; set; }

        public decimal QtyOrdered { get; set; }

        public string UnitOfMeasure { get; set; }

        public string Notes { get; set; }

        public DateTimeOffset CreatedOn { get; set; }
    }

    /// <summary>Body of a create or rename.</summary>
    public class WishListBody
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Every wish list, with the rules of who sees and changes what.
    /// </summary>
    public class WishListStore
    {
        private readonly object gate = new object();
        private readonly ProductLookup products;
        private readonly UserLookup users;

        public WishListStore(List<WishListRecord> lists, ProductLookup products, UserLookup users)
        {
            this.products = products;
            this.users = users;
            Lists = lists ?? new List<WishListRecord>();
            foreach (var line in Lists.SelectMany(o => o.Lines))
            {
                if (line.ProductId == Guid.Empty && !string.IsNullOrEmpty(line.ErpNumber))
                {
                    line.ProductId = products.FindByNumber(line.ErpNumber)?.Id ?? Guid.Empty;
                }
            }
        }

        /// <summary>
        /// All wish lists and their changes live only in this in-memory list loaded from the seed,
        /// so they are lost when the process ends, whereas the real server keeps them in its
        /// database.
        /// </summary>
        public List<WishListRecord> Lists { get; }

        /// <summary>The lines of a list the user owns or sees shared; null when not found or not theirs.</summary>
        public IList<WishListLine> GetWishListLines(string userName, Guid wishListId)
        {
            lock (gate)
            {
                var list = Visible(userName).FirstOrDefault(o => o.Id == wishListId);
                return list?.Lines.Select(o => ToLine(o, userName)).ToList();
            }
        }

        public List<WishList> GetLists(string userName, string sort, string query)
        {
            lock (gate)
            {
                var lists = Visible(userName)
                    .Where(o => string.IsNullOrEmpty(query) || (o.Name ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
                switch ((sort ?? string.Empty).Trim())
                {
                    case "Name":
                        lists = lists.OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase);
                        break;
                    case "Name DESC":
                        lists = lists.OrderByDescending(o => o.Name, StringComparer.OrdinalIgnoreCase);
                        break;
                    case "UpdatedOn DESC":
                        lists = lists.OrderByDescending(o => o.UpdatedOn);
                        break;
                    default:
                        lists = lists.OrderByDescending(o => o.CreatedOn);
                        break;
                }

                return lists.Select(o => ToWishList(o, userName)).ToList();
            }
        }

        public WishList GetList(string userName, Guid id)
        {
            lock (gate)
            {
                var list = Visible(userName).FirstOrDefault(o => o.Id == id);
                return list == null ? null : ToWishList(list, userName);
            }
        }

        /// <summary>Creates a list; an empty name becomes "My List" (numbered when taken). Null and a message when the name is taken.</summary>
        public WishList Create(string userName, string name, string description, out string error)
        {
            lock (gate)
            {
                error = null;
                var own = Lists.Where(o => o.Owner == userName).ToList();
                name = (name ?? string.Empty).Trim();
                if (name.Length == 0)
                {
                    name = "My List";
                    for (var i = 2; own.Any(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)); i++)
                    {
                        name = $"My List {i}";
                    }
                }
                else if (own.Any(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    error = $"A list named \"{name}\" already exists.";
                    return null;
                }

                var now = DateTimeOffset.Now;
                var list = new WishListRecord
                {
                    Id = Guid.NewGuid(),
                    Owner = userName,
                    Name = name,
                    Description = description?.Trim() ?? string.Empty,
                    CreatedOn = now,
                    UpdatedOn = now,
                    UpdatedBy = userName
                };
                Lists.Add(list);
                return ToWishList(list, userName);
            }
        }

        /// <summary>Renames a list the user owns; null and a message otherwise.</summary>
        public WishList Update(string userName, Guid id, WishListBody body, out string error)
        {
            lock (gate)
            {
                error = null;
                var list = Lists.FirstOrDefault(o => o.Id == id && o.Owner == userName);
                if (list == null)
                {
                    error = "List not found.";
                    return null;
                }

                var name = body?.Name?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    error = "A list needs a name.";
                    return null;
                }

                if (Lists.Any(o => o.Owner == userName && o.Id != id && string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    error = $"A list named \"{name}\" already exists.";
                    return null;
                }

                list.Name = name;
                list.Description = body.Description?.Trim() ?? string.Empty;
                Touch(list, userName);
                return ToWishList(list, userName);
            }
        }

        public bool Delete(string userName, Guid id)
        {
            lock (gate)
            {
                return Lists.RemoveAll(o => o.Id == id && o.Owner == userName) > 0;
            }
        }

        /// <summary>Stops sharing a list with the user; a list shared with all customer users cannot be left.</summary>
        public bool Leave(string userName, Guid id)
        {
            lock (gate)
            {
                var list = Lists.FirstOrDefault(o => o.Id == id && o.Owner != userName && o.ShareOption == "IndividualUsers" && o.SharedWith.Contains(userName));
                return list != null && list.SharedWith.Remove(userName);
            }
        }

        /// <summary>Adds products to a list; a product already on it in the same unit gets the quantity added.</summary>
        public List<WishListLine> AddLines(string userName, Guid id, IList<AddCartLine> lines, out string error)
        {
            lock (gate)
            {
                error = null;
                var list = Editable(userName, id);
                if (list == null)
                {
                    error = "List not found.";
                    return null;
                }

                var changed = new List<WishListLineRecord>();
                foreach (var add in lines ?? new List<AddCartLine>())
                {
                    var product = add?.ProductId == null ? null : products.Find(add.ProductId.Value);
                    if (product == null)
                    {
                        error = "Product not found.";
                        return null;
                    }

                    var unitOfMeasure = string.IsNullOrEmpty(add.UnitOfMeasure) ? product.UnitOfMeasure : add.UnitOfMeasure;
                    var quantity = add.QtyOrdered > 0 ? add.QtyOrdered : 1;
                    var line = list.Lines.FirstOrDefault(o => o.ProductId == product.Id && string.Equals(o.UnitOfMeasure ?? string.Empty, unitOfMeasure ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                    if (line == null)
                    {
                        line = new WishListLineRecord
                        {
                            Id = Guid.NewGuid(),
                            ProductId = product.Id,
                            UnitOfMeasure = unitOfMeasure,
                            Notes = add.Notes,
                            CreatedOn = DateTimeOffset.Now
                        };
                        list.Lines.Add(line);
                    }

                    line.QtyOrdered += quantity;
                    changed.Add(line);
                }

                Touch(list, userName);
                return changed.Select(o => ToLine(o, userName)).ToList();
            }
        }

        public List<WishListLine> GetLines(string userName, Guid id, string sort, string query)
        {
            lock (gate)
            {
                var list = Visible(userName).FirstOrDefault(o => o.Id == id);
                if (list == null)
                {
                    return null;
                }

                var lines = list.Lines.Select(o => ToLine(o, userName))
                    .Where(o => string.IsNullOrEmpty(query)
                                || (o.ShortDescription ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                                || (o.ERPNumber ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
                switch ((sort ?? string.Empty).Trim())
                {
                    case "CreatedOn":
                        lines = lines.OrderBy(o => o.CreatedOn);
                        break;
                    case "ShortDescription":
                        lines = lines.OrderBy(o => o.ShortDescription, StringComparer.OrdinalIgnoreCase);
                        break;
                    case "ShortDescription DESC":
                        lines = lines.OrderByDescending(o => o.ShortDescription, StringComparer.OrdinalIgnoreCase);
                        break;
                    default:
                        lines = lines.OrderByDescending(o => o.CreatedOn);
                        break;
                }

                return lines.ToList();
            }
        }

        /// <summary>Saves a line's quantity (above zero) and notes.</summary>
        public WishListLine UpdateLine(string userName, Guid id, Guid lineId, WishListLine body, out string error)
        {
            lock (gate)
            {
                error = null;
                var list = Editable(userName, id);
                var line = list?.Lines.FirstOrDefault(o => o.Id == lineId);
                if (line == null)
                {
                    error = "List line not found.";
                    return null;
                }

                if (body == null || body.QtyOrdered <= 0)
                {
                    error = "The quantity must be above zero.";
                    return null;
                }

                line.QtyOrdered = body.QtyOrdered;
                line.Notes = body.Notes;
                Touch(list, userName);
                return ToLine(line, userName);
            }
        }

        public bool DeleteLine(string userName, Guid id, Guid lineId)
        {
            lock (gate)
            {
                var list = Editable(userName, id);
                if (list == null || list.Lines.RemoveAll(o => o.Id == lineId) == 0)
                {
                    return false;
                }

                Touch(list, userName);
                return true;
            }
        }

        private IEnumerable<WishListRecord> Visible(string userName)
        {
            return Lists.Where(o => o.Owner == userName
                                    || o.ShareOption == "AllCustomerUsers"
                                    || (o.ShareOption == "IndividualUsers" && o.SharedWith.Contains(userName)));
        }

        private WishListRecord Editable(string userName, Guid id)
        {
            return Visible(userName).FirstOrDefault(o => o.Id == id && (o.Owner == userName || o.AllowEditingBySharedWithUsers));
        }

        private static void Touch(WishListRecord list, string userName)
        {
            list.UpdatedOn = DateTimeOffset.Now;
            list.UpdatedBy = userName;
        }

        private WishList ToWishList(WishListRecord list, string userName)
        {
            var lines = list.Lines.Select(o => ToLine(o, userName)).ToList();
            return new WishList
            {
                Id = list.Id,
                Name = list.Name,
                Description = list.Description,
                IsSharedList = list.Owner != userName,
                ShareOption = list.ShareOption,
                SharedByDisplayName = list.Owner != userName ? users.DisplayName(list.Owner) : null,
                WishListSharesCount = list.ShareOption == "Private" ? 0 : list.SharedWith.Count,
                AllowEditingBySharedWithUsers = list.AllowEditingBySharedWithUsers,
                WishListLinesCount = lines.Count,
                CanAddAllToCart = lines.All(o => o.CanAddToCart),
                CreatedOn = list.CreatedOn,
                UpdatedOn = list.UpdatedOn,
                UpdatedByDisplayName = users.DisplayName(list.UpdatedBy),
                WishListLineCollection = lines
            };
        }

        private WishListLine ToLine(WishListLineRecord line, string userName)
        {
            var product = products.Find(line.ProductId);
            var result = new WishListLine
            {
                Id = line.Id,
                ProductId = line.ProductId,
                QtyOrdered = line.QtyOrdered,
                UnitOfMeasure = line.UnitOfMeasure,
                Notes = line.Notes,
                CreatedOn = line.CreatedOn,
                CanEnterQuantity = true
            };
            if (product == null)
            {
                result.ShortDescription = line.ErpNumber;
                return result;
            }

            result.ShortDescription = product.ShortDescription;
            result.SmallImagePath = product.SmallImagePath;
            result.ERPNumber = product.ERPNumber;
            result.ManufacturerItem = product.ManufacturerItem;
            result.CustomerName = product.CustomerName;
            result.Brand = product.Brand;
            result.QuoteRequired = product.QuoteRequired;
            result.TrackInventory = product.TrackInventory;
            result.IsActive = true;
            result.IsVisible = true;
            result.CanAddToCart = product.CanAddToCart;
            result.Pricing = products.Price(product, line.QtyOrdered, line.UnitOfMeasure);
            result.Availability = products.Availability(product, line.UnitOfMeasure);
            if (!string.IsNullOrEmpty(product.ProductCode))
            {
                result.Properties["ProductCode"] = product.ProductCode;
            }

            return result;
        }
    }

    public static class WishListEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            var lists = Json.Load<List<WishListRecord>>(seedDirectory, "wishlists.json");
            services.AddSingleton(provider => new WishListStore(lists, provider.GetRequiredService<ProductLookup>(), provider.GetRequiredService<UserLookup>()));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/wishlists", (HttpContext context, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var lists = store.GetLists(user, QueryValues.Text(context.Request, "sort"), QueryValues.Text(context.Request, "query"));
                var page = QueryValues.Page(lists, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 16), out var pagination);
                return Json.Ok(new WishListCollectionModel { WishListCollection = page, Pagination = pagination });
            });

            app.MapPost("/api/v1/wishlists", async (HttpContext context, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var body = await Json.Read<WishListBody>(context.Request) ?? new WishListBody();
                var list = store.Create(user, body.Name, body.Description, out var error);
                return list == null ? Results.BadRequest(new { message = error }) : Json.Ok(list);
            });

            app.MapGet("/api/v1/wishlists/{id:guid}", (HttpContext context, Guid id, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var list = store.GetList(user, id);
                return list == null ? Results.NotFound(new { message = "List not found." }) : Json.Ok(list);
            });

            app.MapPatch("/api/v1/wishlists/{id:guid}", async (HttpContext context, Guid id, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var list = store.Update(user, id, await Json.Read<WishListBody>(context.Request), out var error);
                return list == null ? Results.BadRequest(new { message = error }) : Json.Ok(list);
            });

            app.MapDelete("/api/v1/wishlists/{id:guid}", (HttpContext context, Guid id, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                return store.Delete(user, id) ? Results.NoContent() : Results.NotFound(new { message = "List not found." });
            });

            app.MapDelete("/api/v1/wishlists/{id:guid}/shares/current", (HttpContext context, Guid id, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                return store.Leave(user, id) ? Results.NoContent() : Results.BadRequest(new { message = "This list cannot be left." });
            });

            app.MapPost("/api/v1/wishlists/{id:guid}/wishlistlines/batch", async (HttpContext context, Guid id, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var body = await Json.Read<WishListAddToCartCollection>(context.Request);
                var lines = store.AddLines(user, id, body?.WishListLines, out var error);
                return lines == null ? Results.BadRequest(new { message = error }) : Json.Ok(lines);
            });

            app.MapGet("/api/v1/wishlists/{id:guid}/wishlistlines", (HttpContext context, Guid id, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var lines = store.GetLines(user, id, QueryValues.Text(context.Request, "sort"), QueryValues.Text(context.Request, "query"));
                if (lines == null)
                {
                    return Results.NotFound(new { message = "List not found." });
                }

                var page = QueryValues.Page(lines, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 16), out var pagination);
                return Json.Ok(new WishListLineCollectionModel { WishListLines = page, Pagination = pagination });
            });

            app.MapPatch("/api/v1/wishlists/{id:guid}/wishlistlines/{lineId:guid}", async (HttpContext context, Guid id, Guid lineId, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var line = store.UpdateLine(user, id, lineId, await Json.Read<WishListLine>(context.Request), out var error);
                return line == null ? Results.BadRequest(new { message = error }) : Json.Ok(line);
            });

            app.MapDelete("/api/v1/wishlists/{id:guid}/wishlistlines/{lineId:guid}", (HttpContext context, Guid id, Guid lineId, WishListStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                return store.DeleteLine(user, id, lineId) ? Results.NoContent() : Results.NotFound(new { message = "List line not found." });
            });
        }
    }
}
