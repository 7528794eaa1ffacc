namespace Jalnotec.Commerce.Core.Converters
{
    using MvvmCross.Converters;
    using System;
    using System.Globalization;

    /// <summary>
    /// Make seperation between Product Number and Unit of Measure
    /// </summary>
    /// <example>
    /// Colon Cleanser / EA <-- " / " is added there
    /// </example>
    public class UnitOfMeassureValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or empty unit gives an empty string, so no bare " / " appears after the
            // product number.
            return !string.IsNullOrEmpty(value) ? " / " + value : string.Empty;
        }
    }
}
