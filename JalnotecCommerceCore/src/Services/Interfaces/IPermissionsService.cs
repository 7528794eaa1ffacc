namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System.Threading.Tasks;

    public interface IPermissionsService
    {
        /// <summary>
        /// Checks if a potentially dangerous permission is granted and requests it otherwise
        /// </summary>
        /// <param name="permission">The permission we want to check and gran</param>
        /// <typeparam name="T">The type of permission we want to check and grant</typeparam>
        /// <returns> The status of the permission </returns>
        /// <exception cref="Xamarin.Essentials.PermissionException">thrown when not all permissions are implemented in their platform 
        /// platforms</exception>
        Task<Xamarin.Essentials.PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
            where T : Xamarin.Essentials.Permissions.BasePermission;
    }
}
