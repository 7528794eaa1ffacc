/*
 * Shows a view only when the bound value's text equals "360", ignoring case. Null or any other
 * value collapses it.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System.Globalization;
    using MvvmCross.Plugin.Visibility;
    using MvvmCross.UI;

    public class ImageType360VisibilityValueConverter : MvxVisibilityValueConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return value == null || !value.ToString().Equals("360", System.StringComparison.OrdinalIgnoreCase)
                ? MvxVisibility.Collapsed
                : MvxVisibility.Visible;
        }
    }
}
