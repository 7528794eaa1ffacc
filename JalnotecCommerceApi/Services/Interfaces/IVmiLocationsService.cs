namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services;

    /// <summary>
    /// VMI locations, their bins, counts and notes.
    /// </summary>
    public interface IVmiLocationsService
    {
        /// <summary>A page of the VMI locations the user works at.</summary>
        Task<GetVmiLocationResult> GetVmiLocations(VmiLocationQueryParameters parameters);

        /// <summary>Saves a location's note; null on failure.</summary>
        Task<VmiLocationModel> SaveVmiLocation(VmiLocationModel vmiLocation);

        /// <summary>Where a customer's address is, through the places look-up; null when unknown.</summary>
        Task<GooglePlace> GetPlaceFromAddresss(BillTo customer);

        /// <summary>A page of a location's bins matching the parameters.</summary>
        Task<GetVmiBinResult> GetVmiBins(VmiBinQueryParameters parameters);

        /// <summary>One bin with its product; null when not found.</summary>
        Task<VmiBinModel> GetVmiBin(VmiBinDetailParameters parameters);

        /// <summary>Records a count of a bin; on failure the answer carries the server's message.</summary>
        Task<ServiceResponse<VmiCountModel>> SaveBinCount(Guid vmiLocationId, Guid vmiBinId, VmiCountModel vmiCount);

        /// <summary>A page of a location's notes, newest first.</summary>
        Task<GetVmiNoteResult> GetVmiLocationNotes(BaseVmiLocationQueryParameters parameters);

        /// <summary>
        /// Places an order for the location from products in its bins (the order is marked with
        /// the location); null when refused.
        /// </summary>
        Task<Order> CreateVmiOrder(Guid vmiLocationId, IList<AddCartLine> lines);
    }
}
