namespace Jalnotec.Commerce.Core.ViewModels.Selection
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The item picked; a picker closed without a pick returns no result at all.
    /// </summary>
    public class CatalogTypeSelectingResult
    {
        public CatalogTypeDto SelectionItem { get; set; }
    }
}
