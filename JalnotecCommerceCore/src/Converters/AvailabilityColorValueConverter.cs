/*
 * Maps an integer availability code to a stock color for binding: 3 gives the low-stock color, 2
 * gives the out-of-stock color, and any other number gives the in-stock color. Helper members
 * expose that result, and the in-stock default, as channel tuples.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System.Drawing;
    using Jalnotec.Commerce.API.Models;
    using MvvmCross.Plugin.Color;

    public class AvailabilityColorValueConverter : MvxColorValueConverter<int>
    {
        protected override Color Convert(int value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == 3)
            {
                return AppColors.LowStockColor;
            }

            return value == 2 ? AppColors.OutOfStockColor : AppColors.InStockColor;
        }

        /// <summary>
        /// Runs the color from Convert through a tuple and returns it in R, G, B, A order, not A,
        /// R, G, B.
        /// </summary>
        protected (int R, int G, int B, int A) ConvertToArgb(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            var color = Convert(value, parameter, culture);
            return (color.R, color.G, color.B, color.A);
        }

        protected (int R, int G, int B, int A) DefaultRgbaColor
        {
            get
            {
                // In-stock is the default because it is also what Convert returns for any
                // unrecognised code.
                var defaultColor = AppColors.InStockColor;
                return (defaultColor.R, defaultColor.G, defaultColor.B, defaultColor.A);
            }
        }
    }
}
