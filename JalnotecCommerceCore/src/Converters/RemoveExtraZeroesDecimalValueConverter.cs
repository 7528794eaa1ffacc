namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Converters;
    using System;
    using System.Globalization;

    /// <summary>
    /// Convertes a value into a string format removing unnecessary zeroes
    /// </summary>
    /// <example>
    /// 1.00 -> 1
    /// </example>
    public class RemoveExtraZeroesDecimalValueConverter : MvxValueConverter<decimal, string>
    {
        protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            // The format keeps at most four decimals and rounds beyond that: 2.50 gives "2.5", and
            // 1.23456 gives "1.2346" with the culture's decimal separator.
            return value.ToString("0.####", culture);
        }
    }
}
