namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Pick-up warehouses.
    /// </summary>
    public interface IWarehouseService
    {
        /// <summary>A page of warehouses, nearest to the point first; null on failure.</summary>
        Task<GetWarehouseCollectionResult> GetWarehouses(double latitude, double longitude, int page, int pageSize);
    }
}
