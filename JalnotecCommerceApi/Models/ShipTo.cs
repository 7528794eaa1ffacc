namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A delivery address of a bill-to (ship-to). IsNew marks one entered by the user and not yet
    /// saved on the server.
    /// </summary>
    public class ShipTo : Address
    {
        public string Id { get; set; }

        public string CustomerNumber { get; set; }

        public string CustomerSequence { get; set; }

        public string CustomerName { get; set; }

        public string Label { get; set; }

        public bool IsDefault { get; set; }

        public bool IsNew { get; set; }
    }
}
