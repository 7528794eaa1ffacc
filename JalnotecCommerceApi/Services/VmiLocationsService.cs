/*
 * Reads and writes VMI locations, their bins, bin counts, notes and orders, and turns a bill-to
 * address into a place through the places service. Reads go through the base class's cached GET,
 * so each distinct URL, page and filter values included, has its own cache entry. Writes skip the
 * cache: saving a location and creating an order give null on any failure, while SaveBinCount
 * keeps the raw response so the server's error can reach the caller.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// VMI locations over /api/v1/vmilocations; addresses are placed through the places look-up.
    /// </summary>
    public class VmiLocationsService : ServiceBase, IVmiLocationsService
    {
        private const string VmiLocationsUrl = "/api/v1/vmilocations";

        private readonly IGooglePlacesService googlePlacesService;

        public VmiLocationsService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService, IGooglePlacesService googlePlacesService)
            : base(clientService, networkService, trackingService, cacheService)
        {
            this.googlePlacesService = googlePlacesService;
        }

        public Task<GetVmiLocationResult> GetVmiLocations(VmiLocationQueryParameters parameters)
        {
            // A null argument is replaced by a new parameters object, so the request uses that
            // object's default page values.
            parameters = parameters ?? new VmiLocationQueryParameters();
            var url = $"{VmiLocationsUrl}?page={parameters.Page}&pageSize={parameters.PageSize}";
            if (parameters.Expand != null && parameters.Expand.Count > 0)
            {
                // The expand names are joined with commas and then escaped as one value, so
                // ["a","b"] becomes expand=a%2Cb.
                url += "&expand=" + Uri.EscapeDataString(string.Join(",", parameters.Expand));
            }

            return GetAsyncWithCachedResponse<GetVmiLocationResult>(url);
        }

        public Task<VmiLocationModel> SaveVmiLocation(VmiLocationModel vmiLocation)
        {
            // A null model completes at once with null and sends nothing.
            if (vmiLocation == null)
            {
                return Task.FromResult<VmiLocationModel>(null);
            }

            return PatchAsyncNoCache<VmiLocationModel>(LocationUrl(vmiLocation.Id), vmiLocation);
        }

        public Task<GooglePlace> GetPlaceFromAddresss(BillTo customer)
        {
            if (customer == null)
            {
                return Task.FromResult<GooglePlace>(null);
            }

            // Blank parts are skipped in both joins: with Address1 "A", City "B", state
            // abbreviation "C" and postal code "D" the look-up text is "A, B, C D", and without a
            // state it is "A, B, D".
            var statePostalCode = string.Join(" ", new[] { customer.State?.Abbreviation, customer.PostalCode }.Where(o => !string.IsNullOrWhiteSpace(o)));
            var address = string.Join(", ", new[] { customer.Address1, customer.City, statePostalCode }.Where(o => !string.IsNullOrWhiteSpace(o)));
            return googlePlacesService.GetPlace(address);
        }

        public Task<GetVmiBinResult> GetVmiBins(VmiBinQueryParameters parameters)
        {
            // parameters must not be null, because it is read here without a check.
            var query = new List<string>
            {
                "page=" + parameters.Page,
                "pageSize=" + parameters.PageSize
            };
            // Search, filter and expand are each added only when non-empty and are escaped
            // separately; here expand is one string, not a list.
            if (!string.IsNullOrEmpty(parameters.SearchCriteria))
            {
                query.Add("searchCriteria=" + Uri.EscapeDataString(parameters.SearchCriteria));
            }

            if (!string.IsNullOrEmpty(parameters.Filter))
            {
                query.Add("filter=" + Uri.EscapeDataString(parameters.Filter));
            }

            if (!string.IsNullOrEmpty(parameters.Expand))
            {
                query.Add("expand=" + Uri.EscapeDataString(parameters.Expand));
            }

            return GetAsyncWithCachedResponse<GetVmiBinResult>(LocationUrl(parameters.VmiLocationId) + "/bins?" + string.Join("&", query));
        }

        public Task<VmiBinModel> GetVmiBin(VmiBinDetailParameters parameters)
        {
            return GetAsyncWithCachedResponse<VmiBinModel>(LocationUrl(parameters.VmiLocationId) + "/bins/" + parameters.VmiBinId);
        }

        public async Task<ServiceResponse<VmiCountModel>> SaveBinCount(Guid vmiLocationId, Guid vmiBinId, VmiCountModel vmiCount)
        {
            // The raw POST keeps a failure status readable. Null means no answer came at all.
            var response = await PostAsyncRaw(LocationUrl(vmiLocationId) + "/bins/" + vmiBinId + "/counts", vmiCount).ConfigureAwait(false);
            if (response == null)
            {
                return null;
            }

            using (response)
            {
                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Success gives only Model, which is null when the body is empty.
                        return new ServiceResponse<VmiCountModel> { Model = await ReadModelAsync<VmiCountModel>(response).ConfigureAwait(false) };
                    }

                    // Any other status gives Error with the numeric code and the message
                    // ReadMessageAsync takes from the body; a throw while reading is tracked and
                    // gives null.
                    return new ServiceResponse<VmiCountModel>
                    {
                        Error = new ErrorResponse
                        {
                            StatusCode = (int)response.StatusCode,
                            Message = await ReadMessageAsync(response).ConfigureAwait(false)
                        }
                    };
                }
                catch (Exception exception)
                {
                    TrackingService?.TrackException(exception);
                    return null;
                }
            }
        }

        public Task<GetVmiNoteResult> GetVmiLocationNotes(BaseVmiLocationQueryParameters parameters)
        {
            return GetAsyncWithCachedResponse<GetVmiNoteResult>($"{LocationUrl(parameters.VmiLocationId)}/notes?page={parameters.Page}&pageSize={parameters.PageSize}");
        }

        public Task<Order> CreateVmiOrder(Guid vmiLocationId, IList<AddCartLine> lines)
        {
            // The lines go out as a JSON array. The created order comes back, or null on any
            // failure.
            return PostAsyncNoCache<Order>(LocationUrl(vmiLocationId) + "/orders", lines);
        }

        private static string LocationUrl(Guid vmiLocationId)
        {
            // The Guid uses its default hyphenated text, giving /api/v1/vmilocations/{guid}.
            return VmiLocationsUrl + "/" + vmiLocationId;
        }
    }
}
