/*
 * Holds the four StorefrontAccess strings as constants, so comparisons use one spelling; they run
 * from no sign-in at all to sign-in required even to browse.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Values of ProductSettings.StorefrontAccess.
    /// </summary>
    public static class StorefrontAccessConstants
    {
        public const string NoSignInRequired = "NoSignInRequired";

        public const string SignInRequiredToAddToCart = "SignInRequiredToAddToCart";

        public const string SignInRequiredToAddToCartOrSeePrices = "SignInRequiredToAddToCartOrSeePrices";

        public const string SignInRequiredToBrowse = "SignInRequiredToBrowse";
    }
}
