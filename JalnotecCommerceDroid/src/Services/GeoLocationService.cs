namespace Jalnotec.Commerce.Droid.Services
{
    using System.Threading.Tasks;
    using Android.App;
    using Android.Gms.Location;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Location = Xamarin.Essentials.Location;

    /// <summary>
    /// Reads the device position from the fused location provider, as the map screens do.
    /// </summary>
    public class GeoLocationService : IGeoLocationService
    {
        private const double MetersPerKilometer = 1000;

        /// <summary>
        /// The fused provider keeps its latest fix up to date, so the current position is that
        /// fix; null when the device has none.
        /// </summary>
        public Task<Location> GetCurrentLocation()
        {
            return this.GetLastKnownLocation();
        }

        /// <summary>
        /// Null when the device has no cached fix.
        /// </summary>
        public async Task<Location> GetLastKnownLocation()
        {
            var androidLocation = await LocationServices.GetFusedLocationProviderClient(Application.Context).GetLastLocationAsync();
            if (androidLocation == null)
            {
                return null;
            }

            return new Location(androidLocation.Latitude, androidLocation.Longitude);
        }

        /// <summary>
        /// In metres, the unit the map screens use for a search radius.
        /// </summary>
        public double GetDistanceBetweenPoints(Location fromSource, Location toDestination)
        {
            return Location.CalculateDistance(fromSource, toDestination, Xamarin.Essentials.DistanceUnits.Kilometers) * MetersPerKilometer;
        }
    }
}
