namespace Jalnotec.Commerce.API.Services.Interfaces
{
    /// <summary>
    /// A place found by the places look-up: its name and where it is.
    /// </summary>
    public class GooglePlace
    {
        public string FormattedName { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
