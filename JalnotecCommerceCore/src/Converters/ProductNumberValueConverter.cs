/*
 * Turns any of several product and line models into the product number shown to the user. It
 * resolves the app configuration's product-code flag and passes it to the matching
 * GetProductNumber extension. Types are tested in order and the first match returns. A value of
 * any other type, including null, is returned unchanged.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System;
    using System.Globalization;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Extensions;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Converters;

    public class ProductNumberValueConverter : MvxValueConverter
    {
        public override object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The flag is resolved on every call, before the type tests. The service must
            // therefore be registered even for values that pass through unchanged.
            var shouldUseProductCode = Mvx.IoCProvider.Resolve<IAppConfigurationService>().CustomUseProductCodeForProductNumber;

            if (value is Product product)
            {
                return product.GetProductNumber(shouldUseProductCode);
            }

            if (value is StyledProduct styledProduct)
            {
                return styledProduct.GetProductNumber(shouldUseProductCode);
            }

            if (value is CartLine cartLine)
            {
                return cartLine.GetProductNumber(shouldUseProductCode);
            }

            if (value is OrderLine orderLine)
            {
                return orderLine.GetProductNumber(shouldUseProductCode);
            }

            if (value is WishListLine wishListLine)
            {
                return wishListLine.GetProductNumber(shouldUseProductCode);
            }

            if (value is InvoiceLine invoiceLine)
            {
                return invoiceLine.GetProductNumber(shouldUseProductCode);
            }

            if (value is AutocompleteProduct autocompleteProduct)
            {
                return autocompleteProduct.GetProductNumber(shouldUseProductCode);
            }

            // Unmatched values go back as they are, so a plain string bound here is shown
            // untouched.
            return value;
        }
    }
}
