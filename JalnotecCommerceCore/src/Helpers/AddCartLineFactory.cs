/*
 * Turns cart lines into add-to-cart requests, one per input in the same order, copying only
 * product id, ordered quantity and unit of measure.
 */
using System.Collections.Generic;
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class AddCartLineFactory : IAddCartLineFactory
    {
        /// <summary>
        /// An empty input gives an empty list, and lines for the same product stay separate rather
        /// than being merged.
        /// </summary>
        public IList<AddCartLine> CreateAddCartLines(IList<CartLine> cartLines)
        {
            var addLines = new List<AddCartLine>();
            foreach (var line in cartLines)
            {
                addLines.Add(new AddCartLine
                    {
                        ProductId = line.ProductId,
                        QtyOrdered = line.QtyOrdered,
                        UnitOfMeasure = line.UnitOfMeasure
                    });
            }
            return addLines;
        }
    }
}
