namespace Jalnotec.Commerce.Core.ViewModels.Selection
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Input to a picker of users or sales reps: the item chosen so far, and whether the signed-in
    /// user is left out of the list.
    /// </summary>
    public class CatalogTypeSelectingParameter
    {
        public CatalogTypeDto CurrentItem { get; set; }

        public bool RemoveMyself { get; set; }
    }
}
