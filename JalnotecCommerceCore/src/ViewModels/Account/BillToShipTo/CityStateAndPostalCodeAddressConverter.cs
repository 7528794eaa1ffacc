/*
 * Value converter that turns an Address into one display line such as "Austin, TX 78701". Each
 * part is added only when it is non-null, and a null address gives an empty string.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo
{
    public class CityStateAndPostalCodeAddressConverter : MvxValueConverter<Address, string>
    {
        protected override string Convert(Address value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string cityStatePostalCode = string.Empty;

            if (value.City != null)
            {
                cityStatePostalCode += $"{value.City}, ";
            }
            if (value.State?.Abbreviation != null)
            {
                cityStatePostalCode += $"{value.State?.Abbreviation} ";
            }
            if (value.PostalCode != null)
            {
                cityStatePostalCode += $"{value.PostalCode}";
            }

            // Trim drops the trailing space left when the postal code is missing, so a city of
            // "Austin" and a state of "TX" give "Austin, TX " and then "Austin, TX".
            cityStatePostalCode = cityStatePostalCode.Trim();

            return cityStatePostalCode;
        }
    }
}
