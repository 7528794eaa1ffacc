/*
 * Value converter that formats an Address as two lines: the first address line, then "City, ST
 * 12345". A null address passes every null-conditional check as absent, so the result is an empty
 * string.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo
{
	public class FullAddressConverter : MvxValueConverter<Address, string>
	{
	    protected override string Convert(Address value, Type targetType, object parameter, CultureInfo culture)
	    {
	        string fullAddress = string.Empty;

            if (value?.Address1 != null)
	        {
	            fullAddress += $"{value.Address1}\n";
            }
	        if (value?.City != null)
	        {
	            fullAddress += $"{value.City}, ";
            }
	        if (value?.State?.Abbreviation != null)
	        {
	            fullAddress += $"{value.State?.Abbreviation} ";
            }
	        if (value?.PostalCode != null)
            {
	            fullAddress += $"{value.PostalCode}";
            }

	        // Trim removes a trailing newline or space, so an address with only Address1 "100 Oak
	        // St" returns "100 Oak St" rather than "100 Oak St\n".
	        fullAddress = fullAddress.Trim();
            return fullAddress;
	    }
  }
}
