/*
 * Passes a bound System.Drawing.Color through unchanged, so a color property can bind through the
 * color converter plumbing.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Plugin.Color;

    public class ColorValueConverter : MvxColorValueConverter<System.Drawing.Color>
    {
        protected override System.Drawing.Color Convert(System.Drawing.Color value, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
