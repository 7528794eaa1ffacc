/*
 * Picks a color from a flag: false gives the quantity-pricing second background color, and true
 * gives the light gray text color.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Plugin.Color;

    public class DisableColorValueConverter : MvxColorValueConverter<bool>
    {
        protected override System.Drawing.Color Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            return !value ? AppColors.QuantityPricingSecondBackgroundColor : AppColors.LightGrayTextColor;
        }
    }
}
