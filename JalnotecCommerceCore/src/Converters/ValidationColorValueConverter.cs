/*
 * Maps a bound boolean to a text color: true gives medium gray, false gives the invalid color.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Plugin.Color;
    using System;
    using System.Drawing;
    using System.Globalization;

    public class ValidationColorValueConverter : MvxColorValueConverter<bool>
    {
        protected override Color Convert(bool value, object parameter, CultureInfo culture)
        {
            return value ? AppColors.MediumGrayTextColor : AppColors.InvalidColor;
        }
    }
}
