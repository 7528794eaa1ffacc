namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// Dealers around a point, nearest first.
    /// </summary>
    public class DealerLocationFinderQueryParameters
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>Miles from the point; null for no limit.</summary>
        public int? Radius { get; set; }

        /// <summary>Part of a dealer's name.</summary>
        public string Name { get; set; }

        public int Page { get; set; } = 1;

        public int PageSize { get; set; } = 16;
    }
}
