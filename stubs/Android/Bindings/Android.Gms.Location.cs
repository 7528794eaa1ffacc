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
    /// The fused location provider. The stand-in device's position is a setting, <see cref="DeviceLocation"/>.
    /// </summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        /// <summary>
        /// A setting of the stand-in device: its position, null for no fix. It starts from the environment
        /// variable ANDROID_STANDIN_LOCATION="latitude,longitude" (e.g. "41.8781,-87.6298"); without it (or
        /// when it does not read as two numbers) there is no fix.
        /// </summary>
        public static Android.Locations.Location DeviceLocation { get; set; } = FromEnvironment();

        public Task<Android.Locations.Location> GetLastLocationAsync()
        {
            return Task.FromResult(DeviceLocation);
        }

        private static Android.Locations.Location FromEnvironment()
        {
            var setting = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_LOCATION");
            var parts = setting?.Split(',');
            if (parts == null
                || parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return null;
            }

            return new Android.Locations.Location { Latitude = latitude, Longitude = longitude };
        }
    }
}
