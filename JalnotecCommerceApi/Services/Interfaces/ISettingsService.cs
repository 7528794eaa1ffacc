namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The store's settings (cached; null when they cannot be read).
    /// </summary>
    public interface ISettingsService
    {
        Task<SettingsModel> GetSettingsAsync();

        Task<ProductSettings> GetProductSettingsAsync();

        Task<AccountSettings> GetAccountSettingsAsync();

        Task<CartSettings> GetCartSettingAsync();

        Task<WishListSettings> GetWishListSettingAsync();

        Task<MobileAppSettings> GetMobileAppSettingAsync();
    }
}
