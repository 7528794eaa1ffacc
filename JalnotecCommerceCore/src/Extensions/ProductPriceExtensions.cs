/*
 * Turns a real-time price DTO into display text for price, subtotal, unit of measure and discount.
 * Each method handles a null DTO and a zero net price before it reads any display fields. Price
 * and subtotal show site messages for a load failure or a zero price, while unit of measure and
 * discount fall back to a default or empty text.
 */
namespace Jalnotec.Commerce.Core.Extensions
{
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Converters;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;

    public static class ProductPriceExtensions
    {
        public static string GetPriceValue(this ProductPriceDto productPrice)
        {
            if (productPrice == null)
            {
                return SiteMessageConstants.ValueRealTimePricingLoadFail;
            }

            return productPrice.UnitNetPrice == decimal.Zero
                ? SiteMessageConstants.ValuePricingZeroPriceMessage
                : productPrice.UnitNetPriceDisplay;
        }

        /// <summary>
        /// This follows the same rules as GetPriceValue but shows the extended display, meaning the
        /// net price for the whole quantity.
        /// </summary>
        public static string GetSubtotalValue(this ProductPriceDto productPrice)
        {
            if (productPrice == null)
            {
                return SiteMessageConstants.ValueRealTimePricingLoadFail;
            }

            return productPrice.UnitNetPrice == decimal.Zero
                ? SiteMessageConstants.ValuePricingZeroPriceMessage
                : productPrice.ExtendedUnitNetPriceDisplay;
        }

        /// <summary>
        /// A null DTO gives the caller's default, which is null if none was passed. A zero price
        /// gives empty text, so no unit appears next to the zero-price message. Otherwise the DTO's
        /// unit is used only when the flag is on and the unit is non-empty. Example: with the flag
        /// on and unit "EA", the result is "EA"; with the flag off, the result is the default.
        /// </summary>
        public static string GetUnitOfMeasure(this ProductPriceDto productPrice, bool shouldUseRealtimePricingForUnitOfMeasure, string defaultUnitOfMeasure = null)
        {
            if (productPrice == null)
            {
                return defaultUnitOfMeasure;
            }

            if (productPrice.UnitNetPrice == decimal.Zero)
            {
                return string.Empty;
            }

            return shouldUseRealtimePricingForUnitOfMeasure && !string.IsNullOrEmpty(productPrice.UnitOfMeasure)
                ? productPrice.UnitOfMeasure
                : defaultUnitOfMeasure;
        }

        public static string GetDiscountValue(this ProductPriceDto productPrice)
        {
            if (productPrice == null || productPrice.UnitNetPrice == decimal.Zero)
            {
                return string.Empty;
            }

            // Delegates to DiscountValueConverter, whose price-DTO branch ignores parameter and
            // culture. The result is null when the list price is not above the net price.
            return (string)new DiscountValueConverter().Convert(productPrice, typeof(string), null, null);
        }
    }
}
