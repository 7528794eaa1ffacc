namespace Jalnotec.Commerce.Droid.Services
{
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content.PM;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Platforms.Android;
    using Xamarin.Essentials;

    /// <summary>
    /// Checks an Android runtime permission and asks the user for it when it is not granted.
    /// </summary>
    public class PermissionsService : IPermissionsService
    {
        private const int PermissionRequestCode = 112;

        /// <summary>
        /// Location while in use is the permission the app asks for; any other kind answers
        /// Unknown. After a request the permission is checked again: granted gives Granted,
        /// otherwise Denied.
        /// </summary>
        public Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
            where T : Permissions.BasePermission
        {
            if (!(permission is Permissions.LocationWhenInUse))
            {
                return Task.FromResult(PermissionStatus.Unknown);
            }

            var androidPermission = Android.Manifest.Permission.AccessFineLocation;
            if (Application.Context.CheckSelfPermission(androidPermission) == Permission.Granted)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            activity?.RequestPermissions(new[] { androidPermission }, PermissionRequestCode);

            var status = Application.Context.CheckSelfPermission(androidPermission) == Permission.Granted
                ? PermissionStatus.Granted
                : PermissionStatus.Denied;
            return Task.FromResult(status);
        }
    }
}
