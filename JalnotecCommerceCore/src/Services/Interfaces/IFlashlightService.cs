/*
 * Toggles the device torch asynchronously and reports through IsTorchOn whether it is currently
 * on.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System.Threading.Tasks;

    public interface IFlashlightService
    {
        #region Properties

        bool IsTorchOn { get; }

        #endregion

        #region Methods

        Task ToggleFlashlight();

        #endregion
    }
}
