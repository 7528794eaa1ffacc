/*
 * Builds a localized "regular price, you save" line for price DTOs, order lines and invoice lines,
 * or null when there is no discount to show. Price DTOs and order lines copy their list and net
 * prices into locals and share one discount calculation. Invoice lines use their own discount
 * amount and percent and return early.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System;
    using System.Globalization;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using MvvmCross.Converters;

    public class DiscountValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string unitListPriceDisplay = null;
            decimal unitListPrice = 0;
            decimal unitNetPrice = 0;

            if (value is ProductPriceDto productPrice)
            {
                unitListPriceDisplay = productPrice.UnitListPriceDisplay;
                unitListPrice = productPrice.UnitListPrice;
                unitNetPrice = productPrice.UnitNetPrice;
            }
            else if (value is OrderLine orderLine)
            {
                unitListPriceDisplay = orderLine.UnitListPriceDisplay;
                unitListPrice = orderLine.UnitListPrice;
                unitNetPrice = orderLine.UnitNetPrice;
            }
            else if (value is InvoiceLine invoiceLine)
            {
                // Invoice lines always return text. It holds the regular price alone, and the
                // savings part is appended only when DiscountPercent is above zero; a null
                // DiscountPercent compares as false.
                var invoiceDiscountAmount = invoiceLine.DiscountAmount;
                var formatValue = $"{LocalizationConstants.Keyword.RegularPrice.Localized()}: {invoiceLine.UnitPriceDisplay}";
                if (invoiceLine.DiscountPercent > 0)
                {
                    // Math.Round on a double rounds half to even, so 12.5 shows as 12.
                    var discountPercent = Math.Round((double)invoiceLine.DiscountPercent.Value);
                    formatValue += $", {LocalizationConstants.Keyword.YouSave.Localized()} {CoreConstants.CurrencySymbol}{invoiceDiscountAmount:0.00} ({discountPercent}%)";
                }

                return formatValue;
            }

            // Null is returned for any other value type, a missing display string, a zero list
            // price, or a net price that is not below the list price. The zero check also guards
            // the division below.
            if (unitListPriceDisplay != null && unitListPrice != 0 && unitListPrice > unitNetPrice)
            {
                var unitDiscountAmount = unitListPrice - unitNetPrice;
                // Example: list 20.00 and net 15.00 give an amount of 5.00 and a percent of
                // round(5 / 20 * 100) = 25.
                var unitDiscountPercent = decimal.Round(((unitListPrice - unitNetPrice) / unitListPrice) * 100);

                return $"{LocalizationConstants.Keyword.RegularPrice.Localized()}: {unitListPriceDisplay}, {LocalizationConstants.Keyword.YouSave.Localized()} {CoreConstants.CurrencySymbol}{unitDiscountAmount:0.00} ({unitDiscountPercent}%)";
            }

            return null;
        }
    }
}
