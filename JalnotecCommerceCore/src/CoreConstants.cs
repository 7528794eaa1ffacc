/*
 * Gathers app-wide constants: a quantity input length limit, string keys used to signal that a
 * screen's data should reload, a currency symbol, date format patterns, and the const keys and
 * values for navigation bundles. Most members are mutable static fields, so code can reassign
 * them. The const entries are compiled into each caller.
 */
using MvvmCross;
namespace Jalnotec.Commerce.Core
{
    public static class CoreConstants
    {
        /// <summary>
        /// Maximum number of characters allowed in a product quantity text field. At 6 characters,
        /// the largest whole quantity that can be typed is 999999.
        /// </summary>
        public static int ProductQuantityTextMaxLenght { get; } = 6;
        /// <summary>
        /// Reload keys are matched by their string value, not by field name. Two keys that share a
        /// value would collide.
        /// </summary>
        public static string WishListsShouldReloadKey = "WishListShouldReloadKey";
        public static string SavedOrdersShouldReloadKey = "SavedOrdersShouldReloadKey";
        public static string InvoiceShouldReloadKey = "InvoiceShouldReloadKey";
        public static string ShopShouldReloadKey = "ShopShouldReloadKey";
        public static string SearchShouldReloadKey = "SearchShouldReloadKey";
        public static string AccountShouldReloadKey = "AccountShouldReloadKey";
        public static string CurrencySymbol = "$";
        /// <summary>
        /// With this pattern, 5 March 2024 formats as "03/05/2024". The short form below gives
        /// "03/05/24", and the full-month form gives "March 05, 2024".
        /// </summary>
        public static string DateFormatString = "MM/dd/yyyy";
        public static string DateFormatShortString = "MM/dd/yy";
        public static string DateFormatFullMonthString = "MMMM dd, yyyy";
        public static string DateFormatFullString = "MM/dd/yyyy HH:mm:ss";
        public static string SavedPaymentsShouldReloadKey = "SavedPaymentsShouldReloadKey";
        public static string CheckoutPaymentsShouldReloadKey = "CheckoutPaymentsShouldReloadKey";
        /// <summary>
        /// The bundle entries are const, so their values are compiled into each place that uses
        /// them.
        /// </summary>
        public const string BundleResetStackKey = "ResetStack";
        public const string BundlePresenterKey = "Presenter";
        public const string BundlePresenterRootValue = "Root";
        public static string QuoteShouldReloadKey = "QuoteShouldReloadKey";
        public static string QuoteDetailsShouldReloadKey = "QuoteDetailShouldReloadKey";
        public static string QuoteMessagesShouldReloadKey = "QuoteMessagesShouldReloadKey";
        public static string ProductDetailsShouldReloadKey = "ProductDetailShouldReloadKey";
        public static string VMILocationShouldReloadKey = "VMILocationShouldReloadKey";
        public const string Current_VMI_Location_Key = "CURRENT_VMI_LOCATION";
    }
}
