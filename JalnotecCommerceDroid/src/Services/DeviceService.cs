namespace Jalnotec.Commerce.Droid.Services
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Hardware.Biometrics;
    using Android.OS;
    using Jalnotec.Commerce.Core.Services.Interfaces;

    /// <summary>
    /// Answers what the app needs to know about the Android device it runs on.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Android's own tablet threshold: a smallest screen side of at least 600 dp.
        /// </summary>
        private const int TabletSmallestWidthDp = 600;

        public bool IsTablet
        {
            get
            {
                var metrics = Application.Context.Resources?.DisplayMetrics;
                if (metrics == null || metrics.Density <= 0)
                {
                    return false;
                }

                var smallestSidePixels = Math.Min(metrics.WidthPixels, metrics.HeightPixels);
                return smallestSidePixels / metrics.Density >= TabletSmallestWidthDp;
            }
        }

        public bool IsPhone => !this.IsTablet;

        public bool IsDesktop => false;

        public bool IsIOS => false;

        public bool IsAndroid => true;

        public bool IsWindows => false;

        public bool IsWinPhone => false;

        /// <summary>
        /// In pixels; 0 when the display metrics are not known.
        /// </summary>
        public float ScreenWidth => Application.Context.Resources?.DisplayMetrics?.WidthPixels ?? 0;

        /// <summary>
        /// In pixels; 0 when the display metrics are not known.
        /// </summary>
        public float ScreenHeight => Application.Context.Resources?.DisplayMetrics?.HeightPixels ?? 0;

        public bool IsLandscape => this.ScreenWidth > this.ScreenHeight;

        public bool HasCamera => Application.Context.PackageManager?.HasSystemFeature(PackageManager.FeatureCamera) ?? false;

        /// <summary>
        /// The version name the app package declares.
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                var context = Application.Context;
                return context.PackageManager?.GetPackageInfo(context.PackageName, 0)?.VersionName;
            }
        }

        public string ApplicationName
        {
            get
            {
                var context = Application.Context;
                return context.ApplicationInfo?.LoadLabel(context.PackageManager);
            }
        }

        /// <summary>
        /// An enrolled fingerprint is offered as TouchID, the app's name for a fingerprint sign-in;
        /// without one, or without a sensor, none is offered.
        /// </summary>
        public DeviceAuthenticationOption AuthenticationOption
        {
            get
            {
                var biometricManager = Application.Context.GetSystemService(Context.BiometricService) as BiometricManager;
                return biometricManager?.CanAuthenticate() == BiometricCode.Success
                    ? DeviceAuthenticationOption.TouchID
                    : DeviceAuthenticationOption.None;
            }
        }

        /// <summary>
        /// Shows the system's biometric prompt; the callback gets whether the finger was
        /// recognised. With no biometric method offered, it gets false at once.
        /// </summary>
        public void BiometricAuthentication(Action<bool> callback)
        {
            if (this.AuthenticationOption == DeviceAuthenticationOption.None)
            {
                callback?.Invoke(false);
                return;
            }

            new BiometricPrompt.Builder(Application.Context)
                .SetTitle(this.ApplicationName)
                .Build()
                .Authenticate(new PromptCallback(callback));
        }

        /// <summary>
        /// Compares against the Android release, e.g. "9" or "8.1". A release that cannot be read
        /// counts as older.
        /// </summary>
        public bool IsRunningOSVersionOrGreater(int majorVersion, int minorVersion)
        {
            var release = Build.VERSION.Release;
            if (string.IsNullOrEmpty(release))
            {
                return false;
            }

            var parts = release.Split('.');
            if (!int.TryParse(parts[0], out var major))
            {
                return false;
            }

            var minor = 0;
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out minor);
            }

            return major > majorVersion || (major == majorVersion && minor >= minorVersion);
        }

        /// <summary>
        /// Hands the prompt's outcome to the caller's callback.
        /// </summary>
        private sealed class PromptCallback : BiometricPrompt.AuthenticationCallback
        {
            private readonly Action<bool> callback;

            public PromptCallback(Action<bool> callback)
            {
                this.callback = callback;
            }

            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
            {
                this.callback?.Invoke(true);
            }

            public override void OnAuthenticationFailed()
            {
                this.callback?.Invoke(false);
            }
        }
    }
}
