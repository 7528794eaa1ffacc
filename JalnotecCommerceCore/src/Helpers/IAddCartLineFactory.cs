/*
 * Declares a factory that turns existing cart lines into a list of AddCartLine models.
 */
namespace Jalnotec.Commerce.Core.Helpers
{
    using Jalnotec.Commerce.API.Models;
    using System.Collections.Generic;

    public interface IAddCartLineFactory
    {
        IList<AddCartLine> CreateAddCartLines(IList<CartLine> cartLines);
    }
}
