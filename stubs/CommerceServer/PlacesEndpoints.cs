// Places look-up area of the CommerceServer stand-in (the app's places service is pointed at this
// machine): typed text to a place and its coordinates, over a small seeded gazetteer.
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnotec.Commerce.API.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// One place of the gazetteer: its formatted name, the names and postal codes it is found by
    /// and its coordinates.
    /// </summary>
    public class GazetteerEntry
    {
        public string FormattedName { get; set; }

        public List<string> Names { get; set; } = new List<string>();

        public List<string> PostalCodes { get; set; } = new List<string>();

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// The gazetteer, as loaded from seed/places.json.
    /// </summary>
    public class PlaceStore
    {
        public PlaceStore(List<GazetteerEntry> places)
        {
            Places = places ?? new List<GazetteerEntry>();
        }

        public List<GazetteerEntry> Places { get; }

        /// <summary>
        /// The best match for the text, or null: a name or formatted name equal to the text, then
        /// a postal code among its words (an address), then a name among its words, then a name
        /// the text starts.
        /// </summary>
        public GooglePlace Find(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var query = text.Trim().ToLowerInvariant();
            var words = query.Split(new[] { ' ', ',', ';', '.', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var padded = " " + string.Join(" ", words) + " ";
            var best = Places
                .Select((place, index) => new { place, index, score = Score(place, query, words, padded) })
                .Where(o => o.score > 0)
                .OrderByDescending(o => o.score)
                .ThenBy(o => o.index)
                .FirstOrDefault()?.place;
            return best == null ? null : new GooglePlace { FormattedName = best.FormattedName, Latitude = best.Latitude, Longitude = best.Longitude };
        }

        private static int Score(GazetteerEntry place, string query, string[] words, string padded)
        {
            var names = place.Names.Select(o => o.ToLowerInvariant()).ToList();
            if (names.Contains(query) || string.Equals(place.FormattedName, query, StringComparison.OrdinalIgnoreCase))
            {
                return 4;
            }

            if (place.PostalCodes.Any(o => words.Contains(o.ToLowerInvariant())))
            {
                return 3;
            }

            if (names.Any(o => padded.Contains(" " + o + " ")))
            {
                return 2;
            }

            if (query.Length >= 3 && names.Any(o => o.StartsWith(query, StringComparison.Ordinal)))
            {
                return 1;
            }

            return 0;
        }
    }

    public static class PlacesEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new PlaceStore(Json.Load<List<GazetteerEntry>>(seedDirectory, "places.json")));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/places", (HttpRequest request, PlaceStore store) =>
            {
                var text = QueryValues.Text(request, "query");
                var place = store.Find(text);
                return place == null ? Results.NotFound(new { message = $"No place matches \"{text}\"." }) : Json.Ok(place);
            });
        }
    }
}
