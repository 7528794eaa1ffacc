/*
 * Exposes device form factor, platform, screen size, camera and version facts plus biometric
 * authentication. DeviceAuthenticationOption names which biometric method, if any, the device
 * offers.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    public enum DeviceAuthenticationOption
    {
        None,

        TouchID,

        FaceID
    }

    /// <summary>
    /// This service is responsable to retrieve information about the Device
    /// </summary>
    public interface IDeviceService
    {
        bool IsTablet { get; }

        bool IsPhone { get; }

        bool IsDesktop { get; }

        bool IsIOS { get; }

        bool IsAndroid { get; }

        bool IsWindows { get; }

        bool IsWinPhone { get; }

        float ScreenWidth { get; }

        float ScreenHeight { get; }

        bool IsLandscape { get; }

        bool HasCamera { get; }

        string CurrentVersion { get; }

        string ApplicationName { get; }

        DeviceAuthenticationOption AuthenticationOption { get; }

        /// <summary>
        /// The outcome is delivered through the callback rather than returned, so callers must
        /// continue their logic inside it.
        /// </summary>
        void BiometricAuthentication(System.Action<bool> callback);

        /// <summary>
        /// Compares the running OS against a major and minor pair; for example, 13 and 0 asks
        /// whether the OS is 13.0 or newer.
        /// </summary>
        bool IsRunningOSVersionOrGreater(int majorVersion, int minorVersion);
    }
}
