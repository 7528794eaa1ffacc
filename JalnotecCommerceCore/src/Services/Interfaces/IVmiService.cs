/*
 * Holds the current VmiLocationModel, which can be saved or updated, and finds the closest
 * VmiLocationModel asynchronously.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using Jalnotec.Commerce.API.Models;
    using System.Threading.Tasks;

    public interface IVmiService
    {
        VmiLocationModel CurrentVmiLocation { get; }

        void SaveCurrentVmiLocation(VmiLocationModel vmiLocation);

        void UpdateCurrentVmiLocation();

        Task<VmiLocationModel> GetClosestVmiLocation();
    }
}
