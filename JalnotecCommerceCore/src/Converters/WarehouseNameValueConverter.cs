/*
 * Produces a warehouse label that prefers Description over Name, or an empty string when the
 * warehouse or both fields are null.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using Jalnotec.Commerce.API.Models;
    using MvvmCross.Converters;
    using System;
    using System.Globalization;

    public class WarehouseNameValueConverter : MvxValueConverter<WarehouseDto, string>
    {
        protected override string Convert(WarehouseDto value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value.Name == null && value.Description == null))
            {
                return string.Empty;
            }

            // An empty but non-null Description is still returned here, even when Name is set.
            return value.Description ?? value.Name;
        }
    }
}
