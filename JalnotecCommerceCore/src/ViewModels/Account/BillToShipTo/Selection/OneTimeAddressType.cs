namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    /// <summary>
    /// This indentifying the type of one time address that the user is trying to introduce
    /// </summary>
    public enum OneTimeAddressType
    {
        /// <summary>
        /// Whether the one-time address is for billing or shipping.
        /// </summary>
        Billing,

        Shipping
    }
}
