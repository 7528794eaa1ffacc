/*
 * Formats a DateTime binding as text; a parameter becomes the format, so "yyyy-MM-dd" builds
 * {0:yyyy-MM-dd}, else plain ToString.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Jalnotec.Commerce.Core.ViewModels.Base.Converters
{
    public class DateStringFormatConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return value.ToString();
            }

            return string.Format($"{{0:{parameter}}}", value);
        }
    }
}
