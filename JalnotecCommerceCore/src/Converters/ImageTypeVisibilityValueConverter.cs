/*
 * Shows a view when the bound value is null or its text equals "Static", ignoring case. Any other
 * non-null value, such as "360", collapses it.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System.Globalization;
    using MvvmCross.Plugin.Visibility;
    using MvvmCross.UI;

    public class ImageTypeVisibilityValueConverter : MvxVisibilityValueConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return value != null && !value.ToString().Equals("Static", System.StringComparison.OrdinalIgnoreCase)
                ? MvxVisibility.Collapsed
                : MvxVisibility.Visible;
        }
    }
}
