/*
 * Decides whether a bound item's product number should be shown. It resolves the app configuration
 * from the MvvmCross IoC container and asks whichever supported model type it receives for its
 * product number. It returns Visible only when that number is non-empty.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Extensions;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Plugin.Visibility;
    using MvvmCross.UI;
    using System.Globalization;

    public class ProductNumberVisibilityValueConverter : MvxVisibilityValueConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            // The flag is resolved on every conversion rather than cached, and is passed to every
            // GetProductNumber call below.
            var useProductCodeConfiguration = Mvx.IoCProvider.Resolve<IAppConfigurationService>().CustomUseProductCodeForProductNumber;
            var productNumber = string.Empty;

            // These are independent ifs, not else-ifs, so a value matching more than one type
            // keeps the number from the last matching branch.
            if (value is Product product)
            {
                productNumber = product.GetProductNumber(useProductCodeConfiguration);
            }

            if (value is StyledProduct styledProduct)
            {
                productNumber = styledProduct.GetProductNumber(useProductCodeConfiguration);
            }

            if (value is CartLine cartLine)
            {
                productNumber = cartLine.GetProductNumber(useProductCodeConfiguration);
            }

            if (value is OrderLine orderLine)
            {
                productNumber = orderLine.GetProductNumber(useProductCodeConfiguration);
            }

            if (value is WishListLine wishListLine)
            {
                productNumber = wishListLine.GetProductNumber(useProductCodeConfiguration);
            }

            if (value is InvoiceLine invoiceLine)
            {
                productNumber = invoiceLine.GetProductNumber(useProductCodeConfiguration);
            }

            if (value is AutocompleteProduct autocompleteProduct)
            {
                productNumber = autocompleteProduct.GetProductNumber(useProductCodeConfiguration);
            }

            // A null value or an unlisted type leaves productNumber empty, so both fall through to
            // Hidden.
            if (!string.IsNullOrEmpty(productNumber) && value != null)
            {
                return MvxVisibility.Visible;
            }

            return MvxVisibility.Hidden;
        }
    }
}
