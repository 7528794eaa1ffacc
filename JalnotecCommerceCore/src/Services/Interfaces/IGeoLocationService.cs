/*
 * Provides current and last known positions as Xamarin.Essentials Location values, plus the
 * distance between two of them.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    public interface IGeoLocationService
    {
        Task<Location> GetCurrentLocation();

        Task<Location> GetLastKnownLocation();

        double GetDistanceBetweenPoints(Location fromSource, Location toDestination);
    }
}
