// Dealer locator area of the CommerceServer stand-in: dealers with coordinates, searched around a
// point with distances worked out from that point.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// The dealers, as loaded from seed/dealers.json.
    /// </summary>
    public class DealerStore
    {
        public DealerStore(List<Dealer> dealers)
        {
            Dealers = dealers ?? new List<Dealer>();
        }

        public List<Dealer> Dealers { get; }

        /// <summary>
        /// Dealers within radius miles of the point (all when radius is null) whose name contains
        /// name, nearest first, each a copy with Distance set.
        /// </summary>
        public List<Dealer> Near(double latitude, double longitude, int? radius, string name)
        {
            return Dealers
                .Where(o => string.IsNullOrWhiteSpace(name) || (o.Name ?? string.Empty).IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(o => WithDistance(o, GeoDistance.Miles(latitude, longitude, o.Latitude, o.Longitude)))
                .Where(o => !radius.HasValue || o.Distance <= radius.Value)
                .OrderBy(o => o.Distance)
                .ThenBy(o => o.Name)
                .ToList();
        }

        private static Dealer WithDistance(Dealer dealer, double distance)
        {
            return new Dealer
            {
                Id = dealer.Id,
                Name = dealer.Name,
                Address1 = dealer.Address1,
                Address2 = dealer.Address2,
                City = dealer.City,
                State = dealer.State,
                PostalCode = dealer.PostalCode,
                Phone = dealer.Phone,
                HtmlContent = dealer.HtmlContent,
                Latitude = dealer.Latitude,
                Longitude = dealer.Longitude,
                Distance = Math.Round(distance, 2)
            };
        }
    }

    /// <summary>
    /// Distances on the earth's surface.
    /// </summary>
    public static class GeoDistance
    {
        private const double EarthRadiusMiles = 3958.8;

        /// <summary>Great-circle (haversine) distance in miles between two points.</summary>
        public static double Miles(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            var dLatitude = Radians(latitude2 - latitude1);
            var dLongitude = Radians(longitude2 - longitude1);
            var a = Math.Sin(dLatitude / 2) * Math.Sin(dLatitude / 2)
                    + Math.Cos(Radians(latitude1)) * Math.Cos(Radians(latitude2)) * Math.Sin(dLongitude / 2) * Math.Sin(dLongitude / 2);
            return EarthRadiusMiles * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }

    /// <summary>
    /// Query string values and paging shared by the quote, wish list, dealer and VMI routes.
    /// </summary>
    public static class QueryValues
    {
        public static string Text(HttpRequest request, string name)
        {
            var value = request.Query[name].ToString();
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        public static int Int(HttpRequest request, string name, int defaultValue)
        {
            return int.TryParse(Text(request, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static int? NullableInt(HttpRequest request, string name)
        {
            return int.TryParse(Text(request, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
        }

        public static double Double(HttpRequest request, string name)
        {
            return double.TryParse(Text(request, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public static DateTimeOffset? Date(HttpRequest request, string name)
        {
            return DateTimeOffset.TryParse(Text(request, name), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value) ? value : (DateTimeOffset?)null;
        }

        /// <summary>A comma separated list; empty when absent.</summary>
        public static List<string> List(HttpRequest request, string name)
        {
            return (Text(request, name) ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
        }

        /// <summary>The items of one page (page from 1) and the paging facts of the whole list.</summary>
        public static List<T> Page<T>(IList<T> items, int page, int pageSize, out Pagination pagination)
        {
            page = Math.Max(1, page);
            pageSize = pageSize <= 0 ? 16 : pageSize;
            pagination = new Pagination
            {
                Page = page,
                PageSize = pageSize,
                TotalItemCount = items.Count,
                NumberOfPages = (items.Count + pageSize - 1) / pageSize
            };
            return items.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }
    }

    public static class DealerEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new DealerStore(Json.Load<List<Dealer>>(seedDirectory, "dealers.json")));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/dealers", (HttpRequest request, DealerStore store) =>
            {
                var dealers = store.Near(
                    QueryValues.Double(request, "latitude"),
                    QueryValues.Double(request, "longitude"),
                    QueryValues.NullableInt(request, "radius"),
                    QueryValues.Text(request, "name"));
                var page = QueryValues.Page(dealers, QueryValues.Int(request, "page", 1), QueryValues.Int(request, "pageSize", 16), out var pagination);
                return Json.Ok(new GetDealerCollectionResult { Dealers = page, Pagination = pagination });
            });
        }
    }
}
