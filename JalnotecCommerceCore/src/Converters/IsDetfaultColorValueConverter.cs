/*
 * Colors by a flag: false gives the dark gray text color, and true gives the primary color.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Plugin.Color;

    public class IsDetfaultColorValueConverter : MvxColorValueConverter<bool>
    {
        protected override System.Drawing.Color Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            return !value ? AppColors.DarkGrayTextColor : AppColors.PrimaryColor;
        }
    }
}
