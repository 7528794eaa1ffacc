/*
 * Shapes the settings service's answer: SettingsModel wraps one SettingsCollection, which groups
 * the store's settings by area (products, cart, orders, wish lists, accounts, customers, quotes,
 * mobile app), each a separate object that stays null unless the answer fills it.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// The store's settings, as the settings service answers them.
    /// </summary>
    public class SettingsModel
    {
        public SettingsCollection SettingsCollection { get; set; }
    }

    public class SettingsCollection
    {
        public ProductSettings ProductSettings { get; set; }

        public CartSettings CartSettings { get; set; }

        public OrderSettings OrderSettings { get; set; }

        public WishListSettings WishListSettings { get; set; }

        public AccountSettings AccountSettings { get; set; }

        public CustomerSettings CustomerSettings { get; set; }

        public QuoteSettings QuoteSettings { get; set; }

        public MobileAppSettings MobileAppSettings { get; set; }
    }
}
