// Catalog area of the CommerceServer stand-in: categories, brands with product lines, products with
// search, facets, sorting and paging, prices with quantity breaks, stock per warehouse, search
// suggestions and pick-up warehouses, all from seed/catalog.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// Routes of the catalog area. The app's catalog services (ProductService, CategoryService,
    /// BrandService, AutocompleteService, WarehouseService) call exactly these.
    /// </summary>
    public static class CatalogEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            var seed = Json.Load<CatalogSeed>(seedDirectory, "catalog.json");
            services.AddSingleton(new CatalogStore(seed));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/products", (HttpContext context, CatalogStore store) =>
                Json.Ok(store.Search(CatalogProductSearch.From(context.Request.Query), Auth.SessionKey(context))));

            app.MapGet("/api/v1/products/{productId:guid}", (Guid productId, HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                var product = store.ViewProduct(productId, query["expand"], query["unitOfMeasure"], Auth.SessionKey(context));
                return product == null
                    ? Results.NotFound(new { message = "Product not found." })
                    : Json.Ok(new GetProductResult { Product = product });
            });

            app.MapPost("/api/v1/realtimepricing", async (HttpRequest request, CatalogStore store) =>
            {
                var parameters = await Json.Read<List<ProductPriceQueryParameter>>(request);
                return Json.Ok(new GetRealTimePricingResult { RealTimePricingResults = store.Price(parameters) });
            });

            app.MapPost("/api/v1/realtimeinventory", async (HttpRequest request, CatalogStore store) =>
            {
                var parameters = await Json.Read<RealTimeInventoryParameters>(request);
                return Json.Ok(new GetRealTimeInventoryResult { RealTimeInventoryResults = store.Inventory(parameters) });
            });

            app.MapGet("/api/v1/categories", (HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                var parentId = CatalogQueryValues.ToGuid(query["parentId"]);
                if (parentId.HasValue && store.FindCategory(parentId.Value) == null)
                {
                    return Results.NotFound(new { message = "Category not found." });
                }

                var depth = CatalogQueryValues.ToInt(query["maxDepth"]) ?? 1;
                return Json.Ok(new GetCategoryCollectionResult { Categories = store.CategoryLevel(parentId, depth) });
            });

            app.MapGet("/api/v1/categories/{categoryId:guid}", (Guid categoryId, CatalogStore store) =>
            {
                var category = store.FindCategory(categoryId);
                return category == null
                    ? Results.NotFound(new { message = "Category not found." })
                    : Json.Ok(store.ToCategory(category, 1));
            });

            app.MapGet("/api/v1/brands", (HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                return Json.Ok(store.Brands(query["startsWith"], CatalogQueryValues.ToInt(query["page"]), CatalogQueryValues.ToInt(query["pageSize"])));
            });

            app.MapGet("/api/v1/brands/{brandId:guid}", (Guid brandId, CatalogStore store) =>
            {
                var brand = store.FindBrand(brandId);
                return brand == null
                    ? Results.NotFound(new { message = "Brand not found." })
                    : Json.Ok(store.ToBrand(brand));
            });

            app.MapGet("/api/v1/brands/{brandId:guid}/categories", (Guid brandId, HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                var result = store.BrandCategories(brandId, CatalogQueryValues.ToInt(query["page"]), CatalogQueryValues.ToInt(query["pageSize"]));
                return result == null ? Results.NotFound(new { message = "Brand not found." }) : Json.Ok(result);
            });

            app.MapGet("/api/v1/brands/{brandId:guid}/categories/{categoryId:guid}", (Guid brandId, Guid categoryId, CatalogStore store) =>
            {
                var result = store.BrandSubCategories(brandId, categoryId);
                return result == null ? Results.NotFound(new { message = "Brand or category not found." }) : Json.Ok(result);
            });

            app.MapGet("/api/v1/brands/{brandId:guid}/productlines", (Guid brandId, HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                var result = store.BrandProductLines(brandId, CatalogQueryValues.ToInt(query["page"]), CatalogQueryValues.ToInt(query["pageSize"]));
                return result == null ? Results.NotFound(new { message = "Brand not found." }) : Json.Ok(result);
            });

            app.MapGet("/api/v1/autocomplete", (HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                return Json.Ok(store.Autocomplete(
                    query["query"],
                    CatalogQueryValues.ToBool(query["productEnabled"]) ?? false,
                    CatalogQueryValues.ToBool(query["brandEnabled"]) ?? false,
                    CatalogQueryValues.ToBool(query["categoryEnabled"]) ?? false));
            });

            app.MapGet("/api/v1/warehouses", (HttpContext context, CatalogStore store) =>
            {
                var query = context.Request.Query;
                return Json.Ok(store.WarehousesNear(
                    CatalogQueryValues.ToDouble(query["latitude"]) ?? 0,
                    CatalogQueryValues.ToDouble(query["longitude"]) ?? 0,
                    CatalogQueryValues.ToInt(query["page"]),
                    CatalogQueryValues.ToInt(query["pageSize"])));
            });
        }
    }

    /// <summary>
    /// The catalog in memory: products, prices, stock per warehouse, categories, brands and the
    /// products each visitor viewed last. Other areas read prices and stock from here.
    /// </summary>
    public class CatalogStore
    {
        private const int DefaultPageSize = 16;
        private const int RecentlyViewedCount = 10;
        private const int AutocompleteCount = 5;
        private const string BestMatch = "bestmatch";

        private static readonly List<SortOption> SortOptions = new List<SortOption>
        {
            new SortOption { DisplayName = "Best Match", SortType = BestMatch },
            new SortOption { DisplayName = "Name: A to Z", SortType = "name asc" },
            new SortOption { DisplayName = "Name: Z to A", SortType = "name desc" },
            new SortOption { DisplayName = "Price: Low to High", SortType = "price asc" },
            new SortOption { DisplayName = "Price: High to Low", SortType = "price desc" }
        };

        private readonly object sync = new object();
        private readonly CatalogSeed seed;
        private readonly Dictionary<Guid, CatalogSeedProduct> products;
        private readonly Dictionary<Guid, CatalogSeedCategory> categories;
        private readonly Dictionary<Guid, CatalogSeedBrand> brands;
        private readonly Dictionary<Guid, (CatalogSeedBrand Brand, CatalogSeedProductLine Line)> productLines;
        private readonly Dictionary<Guid, (CatalogSeedAttributeType Type, CatalogSeedAttributeValue Value)> attributeValues;
        private readonly Dictionary<Guid, (CatalogSeedStyleTrait Trait, CatalogSeedStyleValue Value)> styleValues;
        private readonly Dictionary<string, List<Guid>> recentlyViewed = new Dictionary<string, List<Guid>>();
        private readonly HashSet<string> vocabulary;

        public CatalogStore(CatalogSeed seed)
        {
            this.seed = seed ?? new CatalogSeed();
            products = this.seed.Products.ToDictionary(o => o.Id);
            categories = this.seed.Categories.ToDictionary(o => o.Id);
            brands = this.seed.Brands.ToDictionary(o => o.Id);
            productLines = this.seed.Brands.SelectMany(b => b.ProductLines.Select(l => (b, l))).ToDictionary(o => o.l.Id, o => (o.b, o.l));
            attributeValues = this.seed.AttributeTypes.SelectMany(t => t.Values.Select(v => (t, v))).ToDictionary(o => o.v.Id, o => (o.t, o.v));
            styleValues = this.seed.StyleTraits.SelectMany(t => t.Values.Select(v => (t, v))).ToDictionary(o => o.v.Id, o => (o.t, o.v));

            // Variants take what they do not set themselves from their style parent.
            foreach (var variant in this.seed.Products.Where(o => o.ParentId.HasValue))
            {
                if (products.TryGetValue(variant.ParentId.Value, out var parent))
                {
                    variant.InheritFrom(parent);
                }
            }

            vocabulary = new HashSet<string>(
                this.seed.Products.SelectMany(o => Words(o.Name + " " + o.ShortDescription))
                    .Concat(this.seed.Brands.SelectMany(o => Words(o.Name + " " + string.Join(" ", o.ProductLines.Select(l => l.Name)))))
                    .Concat(this.seed.Categories.SelectMany(o => Words(o.Name)))
                    .Where(o => o.Length >= 3 && o.Any(char.IsLetter)));
        }

        public IReadOnlyList<Warehouse> Warehouses => seed.Warehouses;

        /// <summary>Every product (variants too), each with its brand and its price for one of its default unit.</summary>
        public IReadOnlyList<Product> Products
        {
            get
            {
                lock (sync)
                {
                    var view = CatalogProductView.List(new HashSet<string> { "pricing", "brand" }, true);
                    return seed.Products.Select(o => ToProduct(o, view)).ToList();
                }
            }
        }

        public Warehouse FindWarehouse(Guid warehouseId)
        {
            return seed.Warehouses.FirstOrDefault(o => o.Id == warehouseId);
        }

        /// <summary>A product with its pricing for one of its default unit; null when unknown.</summary>
        public Product FindProduct(Guid productId)
        {
            lock (sync)
            {
                return products.TryGetValue(productId, out var product) ? ToProduct(product, CatalogProductView.Detail(null, null)) : null;
            }
        }

        /// <summary>A product by its product number (ERP number), ignoring case; null when unknown.</summary>
        public Product FindProductByNumber(string erpNumber)
        {
            var product = seed.Products.FirstOrDefault(o => string.Equals(o.ErpNumber, erpNumber, StringComparison.OrdinalIgnoreCase));
            return product == null ? null : FindProduct(product.Id);
        }

        /// <summary>
        /// The price of qtyOrdered of a product in a unit (its default unit when null or unknown),
        /// with quantity breaks and sale price applied; null when the product is unknown.
        /// </summary>
        public ProductPriceDto PriceProduct(Guid productId, string unitOfMeasure, decimal qtyOrdered)
        {
            lock (sync)
            {
                return products.TryGetValue(productId, out var product)
                    ? PriceOf(product, UnitOf(product, unitOfMeasure), qtyOrdered)
                    : null;
            }
        }

        /// <summary>Stock message of a product in a unit over every warehouse; null when unknown.</summary>
        public AvailabilityDto GetAvailability(Guid productId, string unitOfMeasure)
        {
            lock (sync)
            {
                return products.TryGetValue(productId, out var product)
                    ? AvailabilityOf(product, UnitOf(product, unitOfMeasure), true)
                    : null;
            }
        }

        /// <summary>How many base units one unitOfMeasure of the product holds (1 when unknown).</summary>
        public decimal QtyPerBaseUnitOfMeasure(Guid productId, string unitOfMeasure)
        {
            return products.TryGetValue(productId, out var product) ? UnitOf(product, unitOfMeasure).QtyPerBase : 1;
        }

        /// <summary>
        /// Takes qty of a unit out of stock: from the given warehouse, else the default one first
        /// and then the others. Stock does not go below zero. False when the product is unknown.
        /// </summary>
        public bool TakeStock(Guid productId, string unitOfMeasure, decimal qty, Guid? warehouseId = null)
        {
            lock (sync)
            {
                if (!products.TryGetValue(productId, out var product))
                {
                    return false;
                }

                var remaining = qty * UnitOf(product, unitOfMeasure).QtyPerBase;
                var order = warehouseId.HasValue
                    ? new List<Guid> { warehouseId.Value }
                    : seed.Warehouses.Select(o => o.Id).OrderBy(o => o == seed.DefaultWarehouseId ? 0 : 1).ToList();
                foreach (var id in order)
                {
                    if (remaining <= 0)
                    {
                        break;
                    }

                    product.Inventory.TryGetValue(id, out var onHand);
                    var taken = Math.Min(onHand, remaining);
                    product.Inventory[id] = onHand - taken;
                    remaining -= taken;
                }

                return true;
            }
        }

        /// <summary>
        /// A page of products: recently viewed, top sellers, or a search with filters, facets and
        /// a sort.
        /// </summary>
        public GetProductCollectionResult Search(CatalogProductSearch search, string visitorKey)
        {
            lock (sync)
            {
                var result = new GetProductCollectionResult
                {
                    OriginalQuery = search.Query,
                    DidYouMeanSuggestions = new List<SuggestionDto>(),
                    CategoryFacets = new List<CategoryFacetDto>(),
                    BrandFacets = new List<FacetDto>(),
                    ProductLineFacets = new List<FacetDto>(),
                    AttributeTypeFacets = new List<AttributeTypeFacetDto>()
                };
                var view = CatalogProductView.List(search.Expand, search.IncludeAlternateInventory);

                if (search.Expand.Contains("recentlyviewed"))
                {
                    var viewed = RecentlyViewed(visitorKey).Select(o => products[o]).ToList();
                    return Page(result, viewed, search, view, null);
                }

                if (string.Equals(search.Filter, "topsellers", StringComparison.OrdinalIgnoreCase))
                {
                    var scope = search.TopSellersCategoryIds.Count == 0 ? null : search.TopSellersCategoryIds;
                    var sellers = Listable()
                        .Where(o => scope == null || scope.Any(c => InCategory(o, c)))
                        .Where(o => search.BrandIds.Count == 0 || (o.BrandId.HasValue && search.BrandIds.Contains(o.BrandId.Value)))
                        .OrderByDescending(o => o.UnitsSold)
                        .ThenBy(o => o.Name)
                        .Take(search.TopSellersMaxResults ?? search.PageSize ?? DefaultPageSize)
                        .ToList();
                    return Page(result, sellers, search, view, null);
                }

                var scores = TextMatches(search.Query, search.SearchWithin);
                if (search.IncludeSuggestions && !string.IsNullOrWhiteSpace(search.Query))
                {
                    var corrected = Correct(search.Query);
                    if (corrected != null)
                    {
                        if (scores.Count == 0)
                        {
                            var correctedScores = TextMatches(corrected, search.SearchWithin);
                            if (correctedScores.Count > 0)
                            {
                                scores = correctedScores;
                                result.CorrectedQuery = corrected;
                            }
                        }
                        else
                        {
                            result.DidYouMeanSuggestions.Add(new SuggestionDto { Suggestion = corrected, Score = Similarity(search.Query, corrected) });
                        }
                    }
                }

                var matched = scores.Keys.ToList();
                var selectedAttributes = search.AttributeValueIds
                    .Where(attributeValues.ContainsKey)
                    .GroupBy(o => attributeValues[o].Type.Id)
                    .ToDictionary(o => o.Key, o => o.ToList());

                bool ByCategory(CatalogSeedProduct o) => !search.CategoryId.HasValue || InCategory(o, search.CategoryId.Value);
                bool ByBrand(CatalogSeedProduct o) => search.BrandIds.Count == 0 || (o.BrandId.HasValue && search.BrandIds.Contains(o.BrandId.Value));
                bool ByLine(CatalogSeedProduct o) => search.ProductLineIds.Count == 0 || (o.ProductLineId.HasValue && search.ProductLineIds.Contains(o.ProductLineId.Value));
                bool ByAttributes(CatalogSeedProduct o, Guid? exceptType) => selectedAttributes
                    .Where(g => g.Key != exceptType)
                    .All(g => g.Value.Any(v => o.AttributeValueIds.Contains(v)));

                var found = matched.Where(o => ByCategory(o) && ByBrand(o) && ByLine(o) && ByAttributes(o, null)).ToList();

                if (search.Expand.Contains("facets"))
                {
                    result.CategoryFacets = CategoryFacets(matched.Where(o => ByBrand(o) && ByLine(o) && ByAttributes(o, null)).ToList(), search.CategoryId);
                    result.BrandFacets = matched.Where(o => ByCategory(o) && ByLine(o) && ByAttributes(o, null) && o.BrandId.HasValue)
                        .GroupBy(o => o.BrandId.Value)
                        .Select(g => new FacetDto { Id = g.Key, Name = brands[g.Key].Name, Count = g.Count(), Selected = search.BrandIds.Contains(g.Key) })
                        .OrderBy(o => o.Name)
                        .ToList();
                    result.ProductLineFacets = matched.Where(o => ByCategory(o) && ByBrand(o) && ByAttributes(o, null) && o.ProductLineId.HasValue)
                        .GroupBy(o => o.ProductLineId.Value)
                        .Select(g => new FacetDto { Id = g.Key, Name = productLines[g.Key].Line.Name, Count = g.Count(), Selected = search.ProductLineIds.Contains(g.Key) })
                        .OrderBy(o => o.Name)
                        .ToList();
                    result.AttributeTypeFacets = seed.AttributeTypes
                        .Select(t => AttributeFacet(t, matched.Where(o => ByCategory(o) && ByBrand(o) && ByLine(o) && ByAttributes(o, t.Id)).ToList(), search.AttributeValueIds))
                        .Where(o => o.AttributeValueFacets.Count > 0)
                        .ToList();
                }

                return Page(result, Sort(found, search.Sort, scores), search, view, search.Sort);
            }
        }

        /// <summary>
        /// One product as the product screens need it (warehouses only with expand "warehouses");
        /// remembers it as the visitor's (Auth.SessionKey) most recently viewed. Null when unknown.
        /// </summary>
        public Product ViewProduct(Guid productId, string expand, string unitOfMeasure, string visitorKey)
        {
            lock (sync)
            {
                if (!products.TryGetValue(productId, out var product))
                {
                    return null;
                }

                var viewed = RecentlyViewed(visitorKey);
                viewed.Remove(productId);
                viewed.Insert(0, productId);
                if (viewed.Count > RecentlyViewedCount)
                {
                    viewed.RemoveAt(viewed.Count - 1);
                }

                return ToProduct(product, CatalogProductView.Detail(expand, unitOfMeasure));
            }
        }

        /// <summary>Prices for each known product asked for.</summary>
        public List<ProductPriceDto> Price(IList<ProductPriceQueryParameter> parameters)
        {
            lock (sync)
            {
                return (parameters ?? new List<ProductPriceQueryParameter>())
                    .Where(o => o != null && products.ContainsKey(o.ProductId))
                    .Select(o => PriceOf(products[o.ProductId], UnitOf(products[o.ProductId], o.UnitOfMeasure), o.QtyOrdered))
                    .ToList();
            }
        }

        /// <summary>Stock of each known product asked for, per unit and (expand "warehouses") per warehouse.</summary>
        public List<ProductInventoryDto> Inventory(RealTimeInventoryParameters parameters)
        {
            lock (sync)
            {
                var withWarehouses = (parameters?.Expand ?? string.Empty).IndexOf("warehouses", StringComparison.OrdinalIgnoreCase) >= 0;
                return (parameters?.ProductIds ?? new List<Guid>())
                    .Distinct()
                    .Where(products.ContainsKey)
                    .Select(o => products[o])
                    .Select(o => new ProductInventoryDto
                    {
                        ProductId = o.Id,
                        QtyOnHand = StockIn(o, UnitOf(o, null), true),
                        InventoryAvailabilityDtos = o.UnitsOfMeasure.Select(u => new InventoryAvailabilityDto { UnitOfMeasure = u.UnitOfMeasure, Availability = AvailabilityOf(o, u, true) }).ToList(),
                        InventoryWarehousesDtos = withWarehouses
                            ? o.UnitsOfMeasure.Select(u => new InventoryWarehousesDto { UnitOfMeasure = u.UnitOfMeasure, WarehouseDtos = WarehouseStock(o, u) }).ToList()
                            : new List<InventoryWarehousesDto>()
                    })
                    .ToList();
            }
        }

        public CatalogSeedCategory FindCategory(Guid categoryId)
        {
            return categories.TryGetValue(categoryId, out var category) ? category : null;
        }

        /// <summary>The children of a category (the top categories for null), depth levels deep.</summary>
        public List<Category> CategoryLevel(Guid? parentId, int depth)
        {
            return Children(parentId).Select(o => ToCategory(o, Math.Max(depth, 1) - 1)).ToList();
        }

        /// <summary>A category with its subcategories depth levels deep (null beyond that).</summary>
        public Category ToCategory(CatalogSeedCategory category, int depth)
        {
            return new Category
            {
                Id = category.Id,
                Name = category.Name,
                ShortDescription = category.ShortDescription ?? category.Name,
                Path = "/Catalog/" + CategoryPath(category),
                SmallImagePath = category.SmallImagePath,
                LargeImagePath = category.LargeImagePath,
                MobileBannerImageUrl = category.MobileBannerImageUrl,
                MobilePrimaryText = category.MobilePrimaryText,
                MobileSecondaryText = category.MobileSecondaryText,
                MobileTextJustification = category.MobileTextJustification,
                MobileTextColor = category.MobileTextColor,
                SubCategories = depth > 0 ? Children(category.Id).Select(o => ToCategory(o, depth - 1)).ToList() : null
            };
        }

        public CatalogSeedBrand FindBrand(Guid brandId)
        {
            return brands.TryGetValue(brandId, out var brand) ? brand : null;
        }

        public Brand ToBrand(CatalogSeedBrand brand)
        {
            return new Brand
            {
                Id = brand.Id,
                Name = brand.Name,
                DetailPagePath = BrandPath(brand),
                ExternalUrl = brand.ExternalUrl,
                LogoSmallImagePath = brand.LogoSmallImagePath,
                LogoLargeImagePath = brand.LogoLargeImagePath,
                FeaturedImagePath = brand.FeaturedImagePath,
                FeaturedImageAltText = brand.Name,
                HtmlContent = brand.HtmlContent
            };
        }

        /// <summary>A page of brands by name, optionally only names starting with a text.</summary>
        public GetBrandsResult Brands(string startsWith, int? page, int? pageSize)
        {
            var list = seed.Brands
                .Where(o => string.IsNullOrEmpty(startsWith) || o.Name.StartsWith(startsWith, StringComparison.OrdinalIgnoreCase))
                .OrderBy(o => o.Name)
                .ToList();
            var paging = Paging(list.Count, page, pageSize);
            return new GetBrandsResult
            {
                Brands = list.Skip((paging.Page - 1) * paging.PageSize).Take(paging.PageSize).Select(ToBrand).ToList(),
                Pagination = paging
            };
        }

        /// <summary>The top categories holding a brand's products; null for an unknown brand.</summary>
        public GetBrandCategoriesResult BrandCategories(Guid brandId, int? page, int? pageSize)
        {
            var brand = FindBrand(brandId);
            if (brand == null)
            {
                return null;
            }

            var list = BrandCategoriesUnder(brand, null);
            var paging = Paging(list.Count, page, pageSize);
            return new GetBrandCategoriesResult
            {
                BrandCategories = list.Skip((paging.Page - 1) * paging.PageSize).Take(paging.PageSize).ToList(),
                Pagination = paging
            };
        }

        /// <summary>The subcategories of a category holding a brand's products; null when either is unknown.</summary>
        public GetBrandSubCategoriesResult BrandSubCategories(Guid brandId, Guid categoryId)
        {
            var brand = FindBrand(brandId);
            var category = FindCategory(categoryId);
            if (brand == null || category == null)
            {
                return null;
            }

            return new GetBrandSubCategoriesResult
            {
                BrandId = brand.Id,
                CategoryId = category.Id,
                CategoryName = category.Name,
                SubCategories = BrandCategoriesUnder(brand, category.Id)
                    .Select(o => new BrandSubCategory
                    {
                        BrandId = o.BrandId,
                        CategoryId = o.CategoryId,
                        CategoryName = o.CategoryName,
                        CategoryShortDescription = o.CategoryShortDescription,
                        FeaturedImagePath = o.FeaturedImagePath,
                        ProductListPagePath = o.ProductListPagePath
                    })
                    .ToList()
            };
        }

        /// <summary>A page of a brand's product lines, featured first; null for an unknown brand.</summary>
        public GetBrandProductLinesResult BrandProductLines(Guid brandId, int? page, int? pageSize)
        {
            var brand = FindBrand(brandId);
            if (brand == null)
            {
                return null;
            }

            var list = brand.ProductLines.OrderBy(o => o.SortOrder).ThenBy(o => o.Name).ToList();
            var paging = Paging(list.Count, page, pageSize);
            return new GetBrandProductLinesResult
            {
                ProductLines = list.Skip((paging.Page - 1) * paging.PageSize).Take(paging.PageSize)
                    .Select(o => new BrandProductLine
                    {
                        Id = o.Id,
                        BrandId = brand.Id,
                        Name = o.Name,
                        FeaturedImagePath = o.FeaturedImagePath,
                        ProductListPagePath = BrandPath(brand) + "/" + o.UrlSegment,
                        IsFeatured = o.IsFeatured
                    })
                    .ToList(),
                Pagination = paging
            };
        }

        /// <summary>Products, brands (and their product lines) and categories matching the text typed.</summary>
        public AutocompleteResult Autocomplete(string text, bool productEnabled, bool brandEnabled, bool categoryEnabled)
        {
            lock (sync)
            {
                text = (text ?? string.Empty).Trim();
                var result = new AutocompleteResult
                {
                    Products = new List<AutocompleteProduct>(),
                    Brands = new List<AutocompleteBrand>(),
                    Categories = new List<AutocompleteCategory>()
                };
                if (text.Length == 0)
                {
                    return result;
                }

                if (productEnabled)
                {
                    result.Products = TextMatches(text, null)
                        .OrderByDescending(o => o.Value)
                        .ThenBy(o => o.Key.Name)
                        .Take(AutocompleteCount)
                        .Select(o => o.Key)
                        .Select(o => new AutocompleteProduct
                        {
                            Id = o.Id.ToString(),
                            Name = o.Name,
                            Title = o.ShortDescription,
                            Subtitle = o.BrandId.HasValue ? brands[o.BrandId.Value].Name : null,
                            Image = o.Images.FirstOrDefault()?.SmallImagePath,
                            ErpNumber = o.ErpNumber,
                            BrandName = o.BrandId.HasValue ? brands[o.BrandId.Value].Name : null,
                            BrandDetailPagePath = o.BrandId.HasValue ? BrandPath(brands[o.BrandId.Value]) : null,
                            Properties = new Dictionary<string, string>(o.Properties)
                        })
                        .ToList();
                }

                if (brandEnabled)
                {
                    var brandHits = seed.Brands.Where(o => Contains(o.Name, text))
                        .OrderBy(o => o.Name)
                        .Select(o => new AutocompleteBrand { Id = o.Id, Title = o.Name, Image = o.LogoSmallImagePath });
                    var lineHits = seed.Brands.SelectMany(b => b.ProductLines.Where(l => Contains(l.Name, text))
                            .OrderBy(l => l.Name)
                            .Select(l => new AutocompleteBrand { Id = b.Id, Title = b.Name, Image = l.FeaturedImagePath, ProductLineId = l.Id, ProductLineName = l.Name }));
                    result.Brands = brandHits.Concat(lineHits).Take(AutocompleteCount).ToList();
                }

                if (categoryEnabled)
                {
                    result.Categories = seed.Categories.Where(o => Contains(o.Name, text))
                        .OrderBy(o => o.Name)
                        .Take(AutocompleteCount)
                        .Select(o => new AutocompleteCategory
                        {
                            Id = o.Id,
                            Title = o.Name,
                            Subtitle = o.ParentId.HasValue && categories.TryGetValue(o.ParentId.Value, out var parent) ? parent.Name : null,
                            Image = o.SmallImagePath
                        })
                        .ToList();
                }

                return result;
            }
        }

        /// <summary>A page of warehouses nearest the point first, each with its distance in miles.</summary>
        public GetWarehouseCollectionResult WarehousesNear(double latitude, double longitude, int? page, int? pageSize)
        {
            var list = seed.Warehouses
                .Select(o => new Warehouse
                {
                    Id = o.Id,
                    Name = o.Name,
                    Description = o.Description,
                    Address1 = o.Address1,
                    Address2 = o.Address2,
                    City = o.City,
                    State = o.State,
                    PostalCode = o.PostalCode,
                    Phone = o.Phone,
                    Hours = o.Hours,
                    Latitude = o.Latitude,
                    Longitude = o.Longitude,
                    Distance = Math.Round(Miles(latitude, longitude, o.Latitude, o.Longitude), 1)
                })
                .OrderBy(o => o.Distance)
                .ThenBy(o => o.Name)
                .ToList();
            var paging = Paging(list.Count, page, pageSize);
            return new GetWarehouseCollectionResult
            {
                Warehouses = list.Skip((paging.Page - 1) * paging.PageSize).Take(paging.PageSize).ToList(),
                Pagination = paging
            };
        }

        private GetProductCollectionResult Page(GetProductCollectionResult result, List<CatalogSeedProduct> list, CatalogProductSearch search, CatalogProductView view, string sort)
        {
            var paging = Paging(list.Count, search.Page, search.PageSize);
            paging.SortOptions = SortOptions;
            paging.SortType = SortOptions.Any(o => o.SortType == sort) ? sort : BestMatch;
            result.Pagination = paging;
            result.Products = list.Skip((paging.Page - 1) * paging.PageSize).Take(paging.PageSize).Select(o => ToProduct(o, view)).ToList();
            return result;
        }

        private static Pagination Paging(int total, int? page, int? pageSize)
        {
            var size = pageSize.HasValue && pageSize.Value > 0 ? pageSize.Value : DefaultPageSize;
            return new Pagination
            {
                Page = page.HasValue && page.Value > 0 ? page.Value : 1,
                PageSize = size,
                TotalItemCount = total,
                NumberOfPages = (total + size - 1) / size
            };
        }

        private List<CatalogSeedProduct> Sort(List<CatalogSeedProduct> list, string sort, Dictionary<CatalogSeedProduct, int> scores)
        {
            switch (sort)
            {
                case "name asc":
                    return list.OrderBy(o => o.ShortDescription).ToList();
                case "name desc":
                    return list.OrderByDescending(o => o.ShortDescription).ToList();
                case "price asc":
                    return list.OrderBy(o => PriceOf(o, UnitOf(o, null), 1).UnitNetPrice).ThenBy(o => o.ShortDescription).ToList();
                case "price desc":
                    return list.OrderByDescending(o => PriceOf(o, UnitOf(o, null), 1).UnitNetPrice).ThenBy(o => o.ShortDescription).ToList();
                default:
                    return list.OrderByDescending(o => scores.TryGetValue(o, out var score) ? score : 0).ThenBy(o => o.SortOrder).ThenBy(o => o.ShortDescription).ToList();
            }
        }

        /// <summary>Products the list shows: not variants, unless the text is a variant's exact number.</summary>
        private IEnumerable<CatalogSeedProduct> Listable()
        {
            return seed.Products.Where(o => !o.ParentId.HasValue);
        }

        /// <summary>
        /// The products every word of every given text matches (all listable products when no text),
        /// with a relevance score: an exact product number counts most, then name, then description.
        /// </summary>
        private Dictionary<CatalogSeedProduct, int> TextMatches(params string[] texts)
        {
            var words = texts.Where(o => !string.IsNullOrWhiteSpace(o)).SelectMany(Words).ToList();
            var phrases = texts.Where(o => !string.IsNullOrWhiteSpace(o)).Select(o => o.Trim()).ToList();
            var result = new Dictionary<CatalogSeedProduct, int>();
            foreach (var product in seed.Products)
            {
                var exactNumber = phrases.Any(p => string.Equals(p, product.ErpNumber, StringComparison.OrdinalIgnoreCase)
                                                   || string.Equals(p, product.ProductCode, StringComparison.OrdinalIgnoreCase));
                if (product.ParentId.HasValue && !exactNumber)
                {
                    continue;
                }

                if (words.Count == 0)
                {
                    result[product] = 0;
                    continue;
                }

                var number = (product.ErpNumber + " " + product.ProductCode + " " + product.ManufacturerItem).ToLowerInvariant();
                var name = (product.Name + " " + product.ShortDescription).ToLowerInvariant();
                var other = (BrandText(product) + " " + StripTags(product.HtmlContent)).ToLowerInvariant();
                var score = exactNumber ? 100 : 0;
                var all = true;
                foreach (var word in words)
                {
                    if (number.Contains(word))
                    {
                        score += 20;
                    }
                    else if (Words(name).Any(o => o.StartsWith(word, StringComparison.Ordinal)))
                    {
                        score += 10;
                    }
                    else if (name.Contains(word))
                    {
                        score += 5;
                    }
                    else if (other.Contains(word))
                    {
                        score += 1;
                    }
                    else
                    {
                        all = false;
                        break;
                    }
                }

                if (all || exactNumber)
                {
                    result[product] = score;
                }
            }

            return result;
        }

        /// <summary>The text with each word the catalog does not know replaced by the nearest one it does; null when nothing changes.</summary>
        private string Correct(string text)
        {
            var changed = false;
            var corrected = new List<string>();
            foreach (var word in Words(text))
            {
                if (vocabulary.Any(o => o.Contains(word)) || !word.Any(char.IsLetter))
                {
                    corrected.Add(word);
                    continue;
                }

                var limit = word.Length <= 4 ? 1 : 2;
                var nearest = vocabulary
                    .Select(o => (Word: o, Distance: Levenshtein(word, o)))
                    .Where(o => o.Distance <= limit)
                    .OrderBy(o => o.Distance)
                    .ThenBy(o => o.Word)
                    .FirstOrDefault();
                if (nearest.Word != null)
                {
                    corrected.Add(nearest.Word);
                    changed = true;
                }
                else
                {
                    corrected.Add(word);
                }
            }

            return changed ? string.Join(" ", corrected) : null;
        }

        private List<CategoryFacetDto> CategoryFacets(List<CatalogSeedProduct> list, Guid? selectedCategoryId)
        {
            var facets = new List<CategoryFacetDto>();
            if (selectedCategoryId.HasValue && categories.TryGetValue(selectedCategoryId.Value, out var selected))
            {
                facets.Add(new CategoryFacetDto { CategoryId = selected.Id, ShortDescription = selected.ShortDescription ?? selected.Name, Count = list.Count(o => InCategory(o, selected.Id)), Selected = true });
            }

            facets.AddRange(Children(selectedCategoryId)
                .Select(o => new CategoryFacetDto { CategoryId = o.Id, ShortDescription = o.ShortDescription ?? o.Name, Count = list.Count(p => InCategory(p, o.Id)) })
                .Where(o => o.Count > 0));
            return facets.Where(o => o.Count > 0).ToList();
        }

        private static AttributeTypeFacetDto AttributeFacet(CatalogSeedAttributeType type, List<CatalogSeedProduct> list, List<Guid> selected)
        {
            return new AttributeTypeFacetDto
            {
                AttributeTypeId = type.Id,
                Name = type.Name,
                NameDisplay = type.Label ?? type.Name,
                Sort = type.SortOrder,
                AttributeValueFacets = type.Values
                    .Select(v => new AttributeValueFacetDto
                    {
                        AttributeValueId = v.Id,
                        Value = v.Value,
                        ValueDisplay = v.Value,
                        SortOrder = v.SortOrder,
                        Count = list.Count(o => o.AttributeValueIds.Contains(v.Id)),
                        Selected = selected.Contains(v.Id)
                    })
                    .Where(v => v.Count > 0)
                    .ToList()
            };
        }

        private Product ToProduct(CatalogSeedProduct product, CatalogProductView view)
        {
            var unit = UnitOf(product, view.UnitOfMeasure);
            var defaultUnit = UnitOf(product, null);
            var variants = Variants(product);
            var image = product.Images.FirstOrDefault();
            var detail = view.IsDetail;
            var result = new Product
            {
                Id = product.Id,
                Name = product.Name,
                ShortDescription = product.ShortDescription,
                ERPNumber = product.ErpNumber,
                ProductCode = product.ProductCode,
                ManufacturerItem = product.ManufacturerItem,
                PackDescription = product.PackDescription,
                PageTitle = product.ShortDescription,
                UrlSegment = product.UrlSegment,
                ProductDetailUrl = "/Product/" + product.UrlSegment,
                HtmlContent = product.HtmlContent,
                SmallImagePath = image?.SmallImagePath,
                MediumImagePath = image?.MediumImagePath,
                LargeImagePath = image?.LargeImagePath,
                UnitOfMeasure = defaultUnit.UnitOfMeasure,
                UnitOfMeasureDisplay = defaultUnit.Display,
                UnitOfMeasureDescription = defaultUnit.Description,
                SelectedUnitOfMeasure = unit.UnitOfMeasure,
                ProductUnitOfMeasures = product.UnitsOfMeasure.Select(u => new ProductUnitOfMeasure
                {
                    UnitOfMeasure = u.UnitOfMeasure,
                    UnitOfMeasureDisplay = u.Display,
                    Description = u.Description,
                    QtyPerBaseUnitOfMeasure = u.QtyPerBase,
                    IsDefault = u == defaultUnit,
                    Availability = AvailabilityOf(product, u, view.IncludeAlternateInventory)
                }).ToList(),
                QtyOnHand = StockIn(product, defaultUnit, view.IncludeAlternateInventory),
                Availability = AvailabilityOf(product, defaultUnit, view.IncludeAlternateInventory),
                QuoteRequired = product.QuoteRequired,
                TrackInventory = product.TrackInventory,
                CanAddToCart = !product.QuoteRequired && variants.Count == 0,
                IsConfigured = product.Configuration != null,
                IsFixedConfiguration = product.Configuration?.IsFixed ?? false,
                ConfigurationDto = ConfigurationOf(product),
                IsStyleProductParent = variants.Count > 0,
                StyleTraits = StyleTraitsOf(variants),
                Properties = new Dictionary<string, string>(product.Properties)
            };

            if (detail || view.Expand.Contains("brand"))
            {
                result.Brand = product.BrandId.HasValue ? ToBrand(brands[product.BrandId.Value]) : null;
            }

            if (detail || view.Expand.Contains("pricing"))
            {
                result.Pricing = PriceOf(product, unit, 1);
            }

            if (detail || view.Expand.Contains("styledproducts"))
            {
                result.StyledProducts = variants.Select(v => new StyledProduct
                {
                    ProductId = v.Id,
                    Name = v.Name,
                    ShortDescription = v.ShortDescription,
                    ERPNumber = v.ErpNumber,
                    SmallImagePath = v.Images.FirstOrDefault()?.SmallImagePath,
                    MediumImagePath = v.Images.FirstOrDefault()?.MediumImagePath,
                    LargeImagePath = v.Images.FirstOrDefault()?.LargeImagePath,
                    QuoteRequired = v.QuoteRequired,
                    Availability = AvailabilityOf(v, UnitOf(v, null), view.IncludeAlternateInventory),
                    StyleValues = v.StyleValueIds.Where(styleValues.ContainsKey).Select(StyleValueOf).ToList(),
                    Properties = new Dictionary<string, string>(v.Properties)
                }).ToList();
            }

            if (detail)
            {
                result.ProductImages = product.Images.Select((o, i) => new ProductImage
                {
                    Id = StableGuid(product.Id + ":image:" + i),
                    SortOrder = i + 1,
                    SmallImagePath = o.SmallImagePath,
                    MediumImagePath = o.MediumImagePath,
                    LargeImagePath = o.LargeImagePath,
                    AltText = o.AltText
                }).ToList();
                result.Documents = product.Documents.Select((o, i) => new Document
                {
                    Id = StableGuid(product.Id + ":document:" + i),
                    Name = o.Name,
                    Description = o.Description,
                    FilePath = o.FilePath,
                    DocumentType = o.DocumentType
                }).ToList();
                result.Specifications = product.Specifications.Select((o, i) => new SpecificationDto
                {
                    Id = StableGuid(product.Id + ":specification:" + i),
                    Name = o.Name,
                    NameDisplay = o.Name,
                    HtmlContent = o.HtmlContent,
                    SortOrder = i + 1
                }).ToList();
                result.AttributeTypes = product.AttributeValueIds
                    .Where(attributeValues.ContainsKey)
                    .Select(o => attributeValues[o])
                    .GroupBy(o => o.Type)
                    .OrderBy(g => g.Key.SortOrder)
                    .Select(g => new AttributeType
                    {
                        Id = g.Key.Id,
                        Name = g.Key.Name,
                        Label = g.Key.Label ?? g.Key.Name,
                        SortOrder = g.Key.SortOrder,
                        AttributeValues = g.OrderBy(o => o.Value.SortOrder)
                            .Select(o => new AttributeValue { Id = o.Value.Id, Value = o.Value.Value, ValueDisplay = o.Value.Value, SortOrder = o.Value.SortOrder })
                            .ToList()
                    })
                    .ToList();
                result.CrossSells = product.CrossSellIds
                    .Where(products.ContainsKey)
                    .Select(o => ToProduct(products[o], CatalogProductView.List(new HashSet<string> { "pricing", "brand" }, view.IncludeAlternateInventory)))
                    .ToList();
            }

            if (view.Expand.Contains("warehouses"))
            {
                result.Warehouses = WarehouseStock(product, unit);
            }

            return result;
        }

        private ConfigurationDto ConfigurationOf(CatalogSeedProduct product)
        {
            if (product.Configuration == null)
            {
                return null;
            }

            return new ConfigurationDto
            {
                IsFixed = product.Configuration.IsFixed,
                Sections = (product.Configuration.Sections ?? new List<ConfigSectionDto>()).Select(s => new ConfigSectionDto
                {
                    SectionName = s.SectionName,
                    Options = (s.Options ?? new List<ConfigSectionOptionDto>()).Select((o, i) => new ConfigSectionOptionDto
                    {
                        SectionOptionId = o.SectionOptionId != Guid.Empty ? o.SectionOptionId : StableGuid(product.Id + ":" + s.SectionName + ":" + i),
                        SectionName = s.SectionName,
                        Description = o.Description,
                        Price = o.Price,
                        PriceDisplay = Money(o.Price),
                        Selected = o.Selected
                    }).ToList()
                }).ToList()
            };
        }

        private List<StyleTrait> StyleTraitsOf(List<CatalogSeedProduct> variants)
        {
            return variants
                .SelectMany(o => o.StyleValueIds)
                .Distinct()
                .Where(styleValues.ContainsKey)
                .Select(o => styleValues[o])
                .GroupBy(o => o.Trait)
                .OrderBy(g => g.Key.SortOrder)
                .Select(g => new StyleTrait
                {
                    StyleTraitId = g.Key.Id,
                    Name = g.Key.Name,
                    NameDisplay = g.Key.NameDisplay ?? g.Key.Name,
                    SortOrder = g.Key.SortOrder,
                    StyleValues = g.OrderBy(o => o.Value.SortOrder).Select(o => StyleValueOf(o.Value.Id)).ToList()
                })
                .ToList();
        }

        private StyleValue StyleValueOf(Guid styleValueId)
        {
            var (trait, value) = styleValues[styleValueId];
            return new StyleValue
            {
                StyleTraitId = trait.Id,
                StyleTraitName = trait.NameDisplay ?? trait.Name,
                StyleTraitValueId = value.Id,
                Value = value.Value,
                ValueDisplay = value.Value,
                SortOrder = value.SortOrder
            };
        }

        /// <summary>
        /// Prices are kept per base unit: the break reached by the base quantity, or the sale
        /// price when lower, plus the selected configuration options; then times the unit's size.
        /// </summary>
        private ProductPriceDto PriceOf(CatalogSeedProduct product, CatalogSeedUnitOfMeasure unit, decimal qtyOrdered)
        {
            var perUnit = unit.QtyPerBase;
            var baseQty = Math.Max(qtyOrdered, 1) * perUnit;
            var breaks = product.PriceBreaks.Count > 0
                ? product.PriceBreaks.OrderBy(o => o.Qty).ToList()
                : new List<CatalogSeedPriceBreak> { new CatalogSeedPriceBreak { Qty = 1, Price = product.ListPrice ?? 0 } };
            var options = product.Configuration?.Sections?.SelectMany(o => o.Options ?? new List<ConfigSectionOptionDto>()).Where(o => o.Selected).Sum(o => o.Price) ?? 0;
            var listPrice = product.ListPrice ?? breaks[0].Price;
            var breakPrice = breaks.LastOrDefault(o => o.Qty <= baseQty)?.Price ?? listPrice;
            var isOnSale = product.SalePrice.HasValue && product.SalePrice.Value < breakPrice;
            var netPrice = (isOnSale ? product.SalePrice.Value : breakPrice) + options;
            var unitNet = Math.Round(netPrice * perUnit, 2);
            var unitList = Math.Round((listPrice + options) * perUnit, 2);
            var extended = Math.Round(unitNet * qtyOrdered, 2);

            return new ProductPriceDto
            {
                ProductId = product.Id,
                UnitOfMeasure = unit.UnitOfMeasure,
                QtyOrdered = qtyOrdered,
                UnitListPrice = unitList,
                UnitListPriceDisplay = Money(unitList),
                UnitNetPrice = unitNet,
                UnitNetPriceDisplay = Money(unitNet),
                ExtendedUnitNetPrice = extended,
                ExtendedUnitNetPriceDisplay = Money(extended),
                IsOnSale = isOnSale,
                UnitListBreakPrices = breaks
                    .GroupBy(o => Math.Ceiling(o.Qty / perUnit))
                    .Select(g => g.Last())
                    .Select(o => new BreakPriceDto
                    {
                        BreakQty = Math.Ceiling(o.Qty / perUnit),
                        BreakQtyDisplay = Math.Ceiling(o.Qty / perUnit).ToString("0.##", CultureInfo.InvariantCulture),
                        BreakPrice = Math.Round((o.Price + options) * perUnit, 2),
                        BreakPriceDisplay = Money(Math.Round((o.Price + options) * perUnit, 2))
                    })
                    .ToList()
            };
        }

        private AvailabilityDto AvailabilityOf(CatalogSeedProduct product, CatalogSeedUnitOfMeasure unit, bool includeAlternateInventory)
        {
            if (!product.TrackInventory)
            {
                return new AvailabilityDto { MessageType = AvailabilityMessageType.Available, Message = "In Stock" };
            }

            return StockMessage(StockIn(product, unit, includeAlternateInventory));
        }

        private AvailabilityDto StockMessage(decimal qty)
        {
            if (qty <= 0)
            {
                return new AvailabilityDto { MessageType = AvailabilityMessageType.OutOfStock, Message = "Out of Stock" };
            }

            if (qty < seed.LowStockLevel)
            {
                return new AvailabilityDto { MessageType = AvailabilityMessageType.LowStock, Message = $"Low Stock: {qty.ToString("0.##", CultureInfo.InvariantCulture)} left" };
            }

            return new AvailabilityDto { MessageType = AvailabilityMessageType.Available, Message = "In Stock" };
        }

        /// <summary>Whole units in stock: every warehouse, or only the default one; a style parent counts its variants.</summary>
        private decimal StockIn(CatalogSeedProduct product, CatalogSeedUnitOfMeasure unit, bool includeAlternateInventory)
        {
            var variants = Variants(product);
            var holders = variants.Count > 0 ? variants : new List<CatalogSeedProduct> { product };
            var baseQty = holders.Sum(o => o.Inventory
                .Where(i => includeAlternateInventory || i.Key == seed.DefaultWarehouseId)
                .Sum(i => i.Value));
            return Math.Floor(baseQty / unit.QtyPerBase);
        }

        private List<WarehouseDto> WarehouseStock(CatalogSeedProduct product, CatalogSeedUnitOfMeasure unit)
        {
            var variants = Variants(product);
            var holders = variants.Count > 0 ? variants : new List<CatalogSeedProduct> { product };
            return seed.Warehouses.Select(w =>
            {
                var qty = Math.Floor(holders.Sum(o => o.Inventory.TryGetValue(w.Id, out var onHand) ? onHand : 0) / unit.QtyPerBase);
                return new WarehouseDto
                {
                    Id = w.Id,
                    Name = w.Name,
                    Description = w.Description,
                    Qty = qty,
                    Availability = product.TrackInventory ? StockMessage(qty) : StockMessage(seed.LowStockLevel)
                };
            }).ToList();
        }

        private static CatalogSeedUnitOfMeasure UnitOf(CatalogSeedProduct product, string unitOfMeasure)
        {
            return product.UnitsOfMeasure.FirstOrDefault(o => string.Equals(o.UnitOfMeasure, unitOfMeasure, StringComparison.OrdinalIgnoreCase))
                   ?? product.UnitsOfMeasure.FirstOrDefault(o => string.Equals(o.UnitOfMeasure, product.UnitOfMeasure, StringComparison.OrdinalIgnoreCase))
                   ?? product.UnitsOfMeasure.FirstOrDefault()
                   ?? new CatalogSeedUnitOfMeasure { UnitOfMeasure = product.UnitOfMeasure ?? "EA", Display = "Each", Description = "Each", QtyPerBase = 1 };
        }

        private List<CatalogSeedProduct> Variants(CatalogSeedProduct product)
        {
            return seed.Products.Where(o => o.ParentId == product.Id).OrderBy(o => o.ErpNumber).ToList();
        }

        private List<CatalogSeedCategory> Children(Guid? parentId)
        {
            return seed.Categories.Where(o => o.ParentId == parentId).OrderBy(o => o.SortOrder).ThenBy(o => o.Name).ToList();
        }

        /// <summary>Whether the product sits in the category or one below it.</summary>
        private bool InCategory(CatalogSeedProduct product, Guid categoryId)
        {
            foreach (var id in product.CategoryIds)
            {
                for (var current = FindCategory(id); current != null; current = current.ParentId.HasValue ? FindCategory(current.ParentId.Value) : null)
                {
                    if (current.Id == categoryId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private List<BrandCategory> BrandCategoriesUnder(CatalogSeedBrand brand, Guid? parentId)
        {
            var brandProducts = Listable().Where(o => o.BrandId == brand.Id).ToList();
            return Children(parentId)
                .Where(c => brandProducts.Any(p => InCategory(p, c.Id)))
                .Select(c => new BrandCategory
                {
                    BrandId = brand.Id,
                    CategoryId = c.Id,
                    CategoryName = c.Name,
                    CategoryShortDescription = c.ShortDescription ?? c.Name,
                    FeaturedImagePath = c.SmallImagePath,
                    ProductListPagePath = BrandPath(brand) + "/" + CategoryPath(c)
                })
                .ToList();
        }

        private string CategoryPath(CatalogSeedCategory category)
        {
            var segments = new List<string>();
            for (var current = category; current != null; current = current.ParentId.HasValue ? FindCategory(current.ParentId.Value) : null)
            {
                segments.Insert(0, current.UrlSegment ?? current.Name);
            }

            return string.Join("/", segments);
        }

        private static string BrandPath(CatalogSeedBrand brand)
        {
            return "/Brands/" + (brand.UrlSegment ?? brand.Name);
        }

        private string BrandText(CatalogSeedProduct product)
        {
            var text = product.BrandId.HasValue && brands.TryGetValue(product.BrandId.Value, out var brand) ? brand.Name : string.Empty;
            if (product.ProductLineId.HasValue && productLines.TryGetValue(product.ProductLineId.Value, out var line))
            {
                text += " " + line.Line.Name;
            }

            return text;
        }

        private List<Guid> RecentlyViewed(string visitorKey)
        {
            var key = visitorKey ?? string.Empty;
            if (!recentlyViewed.TryGetValue(key, out var list))
            {
                list = new List<Guid>();
                recentlyViewed[key] = list;
            }

            return list;
        }

        private static bool Contains(string text, string part)
        {
            return (text ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static IEnumerable<string> Words(string text)
        {
            var word = new StringBuilder();
            foreach (var c in (text ?? string.Empty).ToLowerInvariant())
            {
                if (char.IsLetterOrDigit(c) || c == '-')
                {
                    word.Append(c);
                }
                else if (word.Length > 0)
                {
                    yield return word.ToString();
                    word.Clear();
                }
            }

            if (word.Length > 0)
            {
                yield return word.ToString();
            }
        }

        private static string StripTags(string html)
        {
            var text = new StringBuilder();
            var inTag = false;
            foreach (var c in html ?? string.Empty)
            {
                if (c == '<')
                {
                    inTag = true;
                }
                else if (c == '>')
                {
                    inTag = false;
                    text.Append(' ');
                }
                else if (!inTag)
                {
                    text.Append(c);
                }
            }

            return text.ToString();
        }

        private static int Levenshtein(string a, string b)
        {
            var previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var current = new int[b.Length + 1];
                current[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
                }

                previous = current;
            }

            return previous[b.Length];
        }

        private static double Similarity(string a, string b)
        {
            a = a.ToLowerInvariant();
            b = b.ToLowerInvariant();
            var length = Math.Max(a.Length, b.Length);
            return length == 0 ? 1 : Math.Round(1 - (double)Levenshtein(a, b) / length, 3);
        }

        private static double Miles(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            const double EarthRadiusMiles = 3958.8;
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLatitude = Radians(latitude2 - latitude1);
            var dLongitude = Radians(longitude2 - longitude1);
            var a = Math.Sin(dLatitude / 2) * Math.Sin(dLatitude / 2)
                    + Math.Cos(Radians(latitude1)) * Math.Cos(Radians(latitude2)) * Math.Sin(dLongitude / 2) * Math.Sin(dLongitude / 2);
            return EarthRadiusMiles * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static string Money(decimal value)
        {
            return "$" + value.ToString("#,##0.00", CultureInfo.InvariantCulture);
        }

        private static Guid StableGuid(string text)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }

    /// <summary>
    /// The product list query as the app's ProductService sends it.
    /// </summary>
    public class CatalogProductSearch
    {
        public string Query { get; set; }

        public string SearchWithin { get; set; }

        public Guid? CategoryId { get; set; }

        public List<Guid> BrandIds { get; set; } = new List<Guid>();

        public List<Guid> ProductLineIds { get; set; } = new List<Guid>();

        public List<Guid> AttributeValueIds { get; set; } = new List<Guid>();

        public string Filter { get; set; }

        public int? TopSellersMaxResults { get; set; }

        public List<Guid> TopSellersCategoryIds { get; set; } = new List<Guid>();

        public int? Page { get; set; }

        public int? PageSize { get; set; }

        public string Sort { get; set; }

        public HashSet<string> Expand { get; set; } = new HashSet<string>();

        public bool IncludeSuggestions { get; set; }

        public bool IncludeAlternateInventory { get; set; } = true;

        public static CatalogProductSearch From(IQueryCollection query)
        {
            return new CatalogProductSearch
            {
                Query = query["query"],
                SearchWithin = query["searchWithin"],
                CategoryId = CatalogQueryValues.ToGuid(query["categoryId"]),
                BrandIds = CatalogQueryValues.ToGuids(query["brandIds"]),
                ProductLineIds = CatalogQueryValues.ToGuids(query["productLineIds"]),
                AttributeValueIds = CatalogQueryValues.ToGuids(query["attributeValueIds"]),
                Filter = query["filter"],
                TopSellersMaxResults = CatalogQueryValues.ToInt(query["topSellersMaxResults"]),
                TopSellersCategoryIds = CatalogQueryValues.ToGuids(query["topSellersCategoryIds"]),
                Page = CatalogQueryValues.ToInt(query["page"]),
                PageSize = CatalogQueryValues.ToInt(query["pageSize"]),
                Sort = string.IsNullOrEmpty(query["sort"]) ? null : query["sort"].ToString().ToLowerInvariant(),
                Expand = CatalogQueryValues.ToSet(query["expand"]),
                IncludeSuggestions = CatalogQueryValues.ToBool(query["includeSuggestions"]) ?? false,
                IncludeAlternateInventory = CatalogQueryValues.ToBool(query["includeAlternateInventory"]) ?? true
            };
        }
    }

    /// <summary>
    /// Which parts of a product to fill.
    /// </summary>
    public class CatalogProductView
    {
        public bool IsDetail { get; set; }

        public HashSet<string> Expand { get; set; } = new HashSet<string>();

        public string UnitOfMeasure { get; set; }

        public bool IncludeAlternateInventory { get; set; } = true;

        public static CatalogProductView List(HashSet<string> expand, bool includeAlternateInventory)
        {
            return new CatalogProductView { Expand = expand ?? new HashSet<string>(), IncludeAlternateInventory = includeAlternateInventory };
        }

        public static CatalogProductView Detail(string expand, string unitOfMeasure)
        {
            return new CatalogProductView { IsDetail = true, Expand = CatalogQueryValues.ToSet(expand), UnitOfMeasure = unitOfMeasure };
        }
    }

    /// <summary>
    /// Query string values as the catalog routes read them; bad values count as absent.
    /// </summary>
    public static class CatalogQueryValues
    {
        public static Guid? ToGuid(string value)
        {
            return Guid.TryParse(value, out var result) ? result : (Guid?)null;
        }

        public static List<Guid> ToGuids(string value)
        {
            return Split(value).Select(ToGuid).Where(o => o.HasValue).Select(o => o.Value).Distinct().ToList();
        }

        public static int? ToInt(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (int?)null;
        }

        public static double? ToDouble(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : (double?)null;
        }

        public static bool? ToBool(string value)
        {
            return bool.TryParse(value, out var result) ? result : (bool?)null;
        }

        public static HashSet<string> ToSet(string value)
        {
            return new HashSet<string>(Split(value).Select(o => o.ToLowerInvariant()));
        }

        private static IEnumerable<string> Split(string value)
        {
            return (value ?? string.Empty).Split(',').Select(o => o.Trim()).Where(o => o.Length > 0);
        }
    }

    /// <summary>
    /// seed/catalog.json.
    /// </summary>
    public class CatalogSeed
    {
        public Guid DefaultWarehouseId { get; set; }

        /// <summary>Below this many units a product shows as low stock.</summary>
        public decimal LowStockLevel { get; set; } = 10;

        public List<Warehouse> Warehouses { get; set; } = new List<Warehouse>();

        public List<CatalogSeedCategory> Categories { get; set; } = new List<CatalogSeedCategory>();

        public List<CatalogSeedBrand> Brands { get; set; } = new List<CatalogSeedBrand>();

        public List<CatalogSeedAttributeType> AttributeTypes { get; set; } = new List<CatalogSeedAttributeType>();

        public List<CatalogSeedStyleTrait> StyleTraits { get; set; } = new List<CatalogSeedStyleTrait>();

        public List<CatalogSeedProduct> Products { get; set; } = new List<CatalogSeedProduct>();
    }

    public class CatalogSeedCategory
    {
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public string UrlSegment { get; set; }

        public int SortOrder { get; set; }

        public string SmallImagePath { get; set; }

        public string LargeImagePath { get; set; }

        public string MobileBannerImageUrl { get; set; }

        public string MobilePrimaryText { get; set; }

        public string MobileSecondaryText { get; set; }

        public string MobileTextJustification { get; set; }

        public string MobileTextColor { get; set; }
    }

    public class CatalogSeedBrand
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string UrlSegment { get; set; }

        public string ExternalUrl { get; set; }

        public string LogoSmallImagePath { get; set; }

        public string LogoLargeImagePath { get; set; }

        public string FeaturedImagePath { get; set; }

        public string HtmlContent { get; set; }

        public List<CatalogSeedProductLine> ProductLines { get; set; } = new List<CatalogSeedProductLine>();
    }

    public class CatalogSeedProductLine
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string UrlSegment { get; set; }

        public string FeaturedImagePath { get; set; }

        public bool IsFeatured { get; set; }

        public int SortOrder { get; set; }
    }

    public class CatalogSeedAttributeType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public int SortOrder { get; set; }

        public List<CatalogSeedAttributeValue> Values { get; set; } = new List<CatalogSeedAttributeValue>();
    }

    public class CatalogSeedAttributeValue
    {
        public Guid Id { get; set; }

        public string Value { get; set; }

        public int SortOrder { get; set; }
    }

    public class CatalogSeedStyleTrait
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string NameDisplay { get; set; }

        public int SortOrder { get; set; }

        public List<CatalogSeedStyleValue> Values { get; set; } = new List<CatalogSeedStyleValue>();
    }

    public class CatalogSeedStyleValue
    {
        public Guid Id { get; set; }

        public string Value { get; set; }

        public int SortOrder { get; set; }
    }

    /// <summary>
    /// A product of the seed. Prices are per base unit (the unit with QtyPerBase 1); stock is in
    /// base units per warehouse id. A variant (ParentId set) takes what it leaves out from its parent.
    /// </summary>
    public class CatalogSeedProduct
    {
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        public string ErpNumber { get; set; }

        public string ProductCode { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public string HtmlContent { get; set; }

        public string ManufacturerItem { get; set; }

        public string PackDescription { get; set; }

        public string UrlSegment { get; set; }

        public Guid? BrandId { get; set; }

        public Guid? ProductLineId { get; set; }

        public List<Guid> CategoryIds { get; set; } = new List<Guid>();

        public List<Guid> AttributeValueIds { get; set; } = new List<Guid>();

        public List<Guid> StyleValueIds { get; set; } = new List<Guid>();

        public decimal? ListPrice { get; set; }

        public decimal? SalePrice { get; set; }

        public List<CatalogSeedPriceBreak> PriceBreaks { get; set; } = new List<CatalogSeedPriceBreak>();

        /// <summary>The default unit of measure.</summary>
        public string UnitOfMeasure { get; set; }

        public List<CatalogSeedUnitOfMeasure> UnitsOfMeasure { get; set; } = new List<CatalogSeedUnitOfMeasure>();

        public bool QuoteRequired { get; set; }

        public bool TrackInventory { get; set; } = true;

        public Dictionary<Guid, decimal> Inventory { get; set; } = new Dictionary<Guid, decimal>();

        public List<CatalogSeedImage> Images { get; set; } = new List<CatalogSeedImage>();

        public List<CatalogSeedDocument> Documents { get; set; } = new List<CatalogSeedDocument>();

        public List<CatalogSeedSpecification> Specifications { get; set; } = new List<CatalogSeedSpecification>();

        public ConfigurationDto Configuration { get; set; }

        /// <summary>Products suggested with this one.</summary>
        public List<Guid> CrossSellIds { get; set; } = new List<Guid>();

        public int UnitsSold { get; set; }

        public int SortOrder { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public void InheritFrom(CatalogSeedProduct parent)
        {
            HtmlContent = HtmlContent ?? parent.HtmlContent;
            ManufacturerItem = ManufacturerItem ?? parent.ManufacturerItem;
            PackDescription = PackDescription ?? parent.PackDescription;
            BrandId = BrandId ?? parent.BrandId;
            ProductLineId = ProductLineId ?? parent.ProductLineId;
            ListPrice = ListPrice ?? parent.ListPrice;
            SalePrice = SalePrice ?? parent.SalePrice;
            UnitOfMeasure = UnitOfMeasure ?? parent.UnitOfMeasure;
            CategoryIds = CategoryIds.Count > 0 ? CategoryIds : parent.CategoryIds;
            AttributeValueIds = AttributeValueIds.Count > 0 ? AttributeValueIds : parent.AttributeValueIds;
            PriceBreaks = PriceBreaks.Count > 0 ? PriceBreaks : parent.PriceBreaks;
            UnitsOfMeasure = UnitsOfMeasure.Count > 0 ? UnitsOfMeasure : parent.UnitsOfMeasure;
            Documents = Documents.Count > 0 ? Documents : parent.Documents;
            Specifications = Specifications.Count > 0 ? Specifications : parent.Specifications;
            QuoteRequired = QuoteRequired || parent.QuoteRequired;
        }
    }

    public class CatalogSeedPriceBreak
    {
        /// <summary>From this many base units on.</summary>
        public decimal Qty { get; set; }

        /// <summary>Price per base unit.</summary>
        public decimal Price { get; set; }
    }

    public class CatalogSeedUnitOfMeasure
    {
        public string UnitOfMeasure { get; set; }

        public string Display { get; set; }

        public string Description { get; set; }

        public decimal QtyPerBase { get; set; } = 1;
    }

    public class CatalogSeedImage
    {
        public string SmallImagePath { get; set; }

        public string MediumImagePath { get; set; }

        public string LargeImagePath { get; set; }

        public string AltText { get; set; }
    }

    public class CatalogSeedDocument
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string FilePath { get; set; }

        public string DocumentType { get; set; }
    }

    public class CatalogSeedSpecification
    {
        public string Name { get; set; }

        public string HtmlContent { get; set; }
    }
}
