namespace Jalnotec.Commerce.Core.Converters
{
    using System;
    using System.Globalization;
    using MvvmCross.Converters;

    public class NotConverter : MvxValueConverter<bool, bool>
    {
        /// <summary>
        /// Plain boolean inverse, so it works both ways in two-way bindings.
        /// </summary>
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
