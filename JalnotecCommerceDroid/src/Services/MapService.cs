namespace Jalnotec.Commerce.Droid.Services
{
    using System.Globalization;
    using System.Threading.Tasks;
    using Android.Content;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Platforms.Android;

    /// <summary>
    /// Opens the device's map app on a position with a geo: link.
    /// </summary>
    public class MapService : IMapService
    {
        /// <summary>
        /// Does nothing when no screen is on top or no app handles the link.
        /// </summary>
        public Task OpenMaps(double latitude, double longitude)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity == null)
            {
                return Task.CompletedTask;
            }

            // Invariant formatting keeps the decimal point whatever the device language.
            var position = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            var mapIntent = new Intent("android.intent.action.VIEW");
            mapIntent.SetFlags(ActivityFlags.NewTask);
            mapIntent.SetData(Android.Net.Uri.Parse($"geo:{position}?q={position}"));

            try
            {
                activity.StartActivity(mapIntent);
            }
            catch (ActivityNotFoundException)
            {
            }

            return Task.CompletedTask;
        }
    }
}
