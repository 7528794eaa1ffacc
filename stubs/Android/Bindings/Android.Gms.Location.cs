// Stands in for the Google Play Services Location binding (Xamarin.GooglePlayServices.Location): Android.Gms.Location.
using System.Globalization;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Gms.Location
{
    public class LocationServices : Java.Lang.Object
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context)
        {
            return new FusedLocationProviderClient();
        }
    }

    /// <summary>
    /// The fused location provider. The stand-in device's position is a setting: the environment
    /// variable ANDROID_STANDIN_LOCATION="latitude,longitude" (e.g. "41.8781,-87.6298"); without it
    /// (or when it does not read as two numbers) there is no fix and the last location is null.
    /// </summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        public Task<Android.Locations.Location> GetLastLocationAsync()
        {
            var setting = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_LOCATION");
            var parts = setting?.Split(',');
            if (parts == null
                || parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return Task.FromResult<Android.Locations.Location>(null);
            }

            return Task.FromResult(new Android.Locations.Location { Latitude = latitude, Longitude = longitude });
        }
    }
}
