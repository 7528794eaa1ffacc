namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A VMI location: a place at a customer where the store keeps bins of products stocked.
    /// </summary>
    public class VmiLocationModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>The location's note, kept for whoever counts or orders there.</summary>
        public string Note { get; set; }

        public string CustomerId { get; set; }

        /// <summary>The customer the location is at (expand "customer").</summary>
        public BillTo Customer { get; set; }
    }
}
