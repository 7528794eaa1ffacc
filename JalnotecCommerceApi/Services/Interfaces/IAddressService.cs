namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The signed-in user's bill-tos and ship-tos.
    /// </summary>
    public interface IAddressService
    {
        /// <summary>A page of the bill-tos the user may buy for, filtered by text (null = all); null on failure.</summary>
        Task<BillToCollectionModel> GetBillTos(string filter, int page, int pageSize);

        /// <summary>A page of the bill-to's ship-tos, filtered by text (null = all); null on failure.</summary>
        Task<ShipToCollectionModel> GetShipTos(string billToId, string filter, int page, int pageSize);

        /// <summary>Saves a new ship-to under the bill-to (the session's when null); the saved ship-to, or null when refused.</summary>
        Task<ShipTo> PostShipToAddressAsync(string billToId, ShipTo shipTo);
    }
}
