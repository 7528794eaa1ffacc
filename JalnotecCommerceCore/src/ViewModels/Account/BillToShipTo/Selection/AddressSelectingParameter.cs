/*
 * Data carriers for address selection. The parameter holds the ship-to, bill-to and one-time
 * addresses and whether a one-time address is allowed.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    public class AddressSelectingParameter
    {
        public Address ShipTo { get; set; }
        public Address BillTo { get; set; }
        public Address OneTimeAddress { get; set; }
        public bool AllowOneTimeAddress { get; set; }
    }

    /// <summary>
    /// Returns the chosen address, with a flag that marks it as a one-time address.
    /// </summary>
    public class AddressSelectingResult
    {
        public Address Selection { get; set; }
        public bool IsOneTimeAddress { get; set; }
    }
}
