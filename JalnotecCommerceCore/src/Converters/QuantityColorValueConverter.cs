/*
 * Maps an insufficient-inventory flag to a border color: false gives the default border color,
 * true the out-of-stock color.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Plugin.Color;
    using System;
    using System.Drawing;
    using System.Globalization;

    public class QuantityColorValueConverter : MvxColorValueConverter<bool>
    {
        protected override Color Convert(bool isInventoryQuantityInsufficient, object parameter, CultureInfo culture)
        {
            return !isInventoryQuantityInsufficient ? AppColors.DefaultBorderColor : AppColors.OutOfStockColor;
        }
    }
}
