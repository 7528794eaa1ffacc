namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A customer account that is billed (bill-to).
    /// </summary>
    public class BillTo : Address
    {
        /// <summary>Id (GUID text); empty for a one-time address.</summary>
        public string Id { get; set; }

        public string CustomerNumber { get; set; }

        public string CustomerSequence { get; set; }

        public string CustomerName { get; set; }

        public string Label { get; set; }

        public bool IsDefault { get; set; }
    }
}
