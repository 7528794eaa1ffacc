namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using MvvmCross.ViewModels;
    using System.Threading.Tasks;

    /// <summary>
    /// This service is responsable to open an App from some URL
    /// </summary>
    public interface IMapService
    {
        /// <summary>
        /// Opens the device map app at the given latitude and longitude.
        /// </summary>
        Task OpenMaps(double latitude, double longitude);
    }
}
