namespace Jalnotec.Commerce.Droid.Services
{
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Hardware.Camera2;
    using Jalnotec.Commerce.Core.Services.Interfaces;

    /// <summary>
    /// Switches the torch of the device's first camera. Setup registers it as one shared instance,
    /// so every scanner screen sees the same state.
    /// </summary>
    public class FlashlightService : IFlashlightService
    {
        public bool IsTorchOn { get; private set; }

        /// <summary>
        /// Without a camera the torch stays off.
        /// </summary>
        public Task ToggleFlashlight()
        {
            var cameraManager = Application.Context.GetSystemService(Context.CameraService) as CameraManager;
            var cameraId = cameraManager?.GetCameraIdList()?.FirstOrDefault();
            if (cameraId == null)
            {
                this.IsTorchOn = false;
                return Task.CompletedTask;
            }

            var turnOn = !this.IsTorchOn;
            cameraManager.SetTorchMode(cameraId, turnOn);
            this.IsTorchOn = turnOn;
            return Task.CompletedTask;
        }
    }
}
