/*
 * Wraps one QuoteQueryParameters value in a public, mutable field.
 */
using Jalnotec.Commerce.API.Models.Parameters;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteFilterParameter
    {
        public QuoteQueryParameters QuoteParameters;
    }
}
