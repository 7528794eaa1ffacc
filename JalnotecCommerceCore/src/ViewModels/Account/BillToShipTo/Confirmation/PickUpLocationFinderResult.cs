namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Returned when the pick-up location finder closes with a choice; a cancelled finder returns
    /// no result at all.
    /// </summary>
    public class PickUpLocationFinderResult
    {
        public Warehouse Warehouse { get; set; }
    }
}
