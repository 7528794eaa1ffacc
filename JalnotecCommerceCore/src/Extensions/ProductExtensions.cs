/*
 * Resolves the number to display for a product or for a cart, order, wish list, invoice,
 * autocomplete or quote line. Every overload follows one fallback chain. Null input gives an empty
 * string, and the ERP number is used when product codes are off. Otherwise the first non-empty
 * value is taken from a property keyed "ProductCode" or a property whose key ends in
 * "_ProductCode", both ignoring case, and the ERP number is the final fallback. Only the Product
 * overload also checks a dedicated ProductCode field first.
 */
namespace Jalnotec.Commerce.Core.Extensions
{
    using System.Linq;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    public static class ProductExtensions
    {
        /// <summary>
        /// The order of preference is the ProductCode field, the "ProductCode" property, any
        /// "_ProductCode"-suffixed property, then ERPNumber. Example: with codes on, ProductCode
        /// empty and the property "Custom_ProductCode" set to "AB-1", the exact-key lookup finds
        /// nothing and the suffix lookup returns "AB-1".
        /// </summary>
        public static string GetProductNumber(this Product product, bool shouldUseProductCodeForProductNumber)
        {
            // Extension methods can run on a null receiver, so null is accepted here and yields
            // empty text rather than null.
            if (product == null)
            {
                return string.Empty;
            }

            // The ERP number is read before the flag check because it is both the answer when
            // codes are off and the last fallback.
            var productNumber = product.ERPNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            if (!string.IsNullOrEmpty(product.ProductCode))
            {
                return product.ProductCode;
            }

            // A matching key whose value is empty counts as no match, so the suffix search runs
            // next.
            var propertyValue = product.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            // If several keys end in "_ProductCode", the first one enumerated is used.
            propertyValue = product.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            // When codes are on but none is found, the ERP number is still shown rather than empty
            // text.
            return productNumber;
        }

        /// <summary>
        /// Styled products have no dedicated code field, so the chain starts at the properties and
        /// falls back to ERPNumber.
        /// </summary>
        public static string GetProductNumber(this StyledProduct styledProduct, bool shouldUseProductCodeForProductNumber)
        {
            if (styledProduct == null)
            {
                return string.Empty;
            }

            var productNumber = styledProduct.ERPNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            // The exact key is checked first: if both "ProductCode" and "X_ProductCode" hold
            // values, the exact key wins.
            var propertyValue = styledProduct.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = styledProduct.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }

        /// <summary>
        /// Cart lines read their fallback from ErpNumber and otherwise run the same property chain.
        /// </summary>
        public static string GetProductNumber(this CartLine cartLine, bool shouldUseProductCodeForProductNumber)
        {
            if (cartLine == null)
            {
                return string.Empty;
            }

            var productNumber = cartLine.ErpNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            var propertyValue = cartLine.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = cartLine.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }

        /// <summary>
        /// Order lines fall back to ProductErpNumber; the property chain matches the other
        /// overloads.
        /// </summary>
        public static string GetProductNumber(this OrderLine orderLine, bool shouldUseProductCodeForProductNumber)
        {
            if (orderLine == null)
            {
                return string.Empty;
            }

            var productNumber = orderLine.ProductErpNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            var propertyValue = orderLine.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = orderLine.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }

        /// <summary>
        /// Wish list lines fall back to ERPNumber, with the same property chain.
        /// </summary>
        public static string GetProductNumber(this WishListLine wishListLine, bool shouldUseProductCodeForProductNumber)
        {
            if (wishListLine == null)
            {
                return string.Empty;
            }

            var productNumber = wishListLine.ERPNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            var propertyValue = wishListLine.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = wishListLine.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }

        /// <summary>
        /// Invoice lines fall back to ProductErpNumber, with the same property chain.
        /// </summary>
        public static string GetProductNumber(this InvoiceLine invoiceLine, bool shouldUseProductCodeForProductNumber)
        {
            if (invoiceLine == null)
            {
                return string.Empty;
            }

            var productNumber = invoiceLine.ProductErpNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            var propertyValue = invoiceLine.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = invoiceLine.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }

        /// <summary>
        /// Autocomplete results fall back to ErpNumber, with the same property chain.
        /// </summary>
        public static string GetProductNumber(this AutocompleteProduct autocompleteProduct, bool shouldUseProductCodeForProductNumber)
        {
            if (autocompleteProduct == null)
            {
                return string.Empty;
            }

            var productNumber = autocompleteProduct.ErpNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            var propertyValue = autocompleteProduct.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = autocompleteProduct.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }

        /// <summary>
        /// Quote lines fall back to ErpNumber, with the same property chain.
        /// </summary>
        public static string GetProductNumber(this QuoteLine quoteLine, bool shouldUseProductCodeForProductNumber)
        {
            if (quoteLine == null)
            {
                return string.Empty;
            }

            var productNumber = quoteLine.ErpNumber;
            if (!shouldUseProductCodeForProductNumber)
            {
                return productNumber;
            }

            var propertyValue = quoteLine.Properties
                .FirstOrDefault(p => p.Key.Equals("ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            propertyValue = quoteLine.Properties
                .FirstOrDefault(p => p.Key.EndsWith("_ProductCode", System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(propertyValue.Value))
            {
                return propertyValue.Value;
            }

            return productNumber;
        }
    }
}
