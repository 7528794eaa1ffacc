namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A bin at a VMI location holding one product, with its last counts and last order.
    /// </summary>
    public class VmiBinModel
    {
        public Guid Id { get; set; }

        public Guid VmiLocationId { get; set; }

        public string BinNumber { get; set; }

        public Guid? ProductId { get; set; }

        /// <summary>The product kept in the bin (expand "product").</summary>
        public Product Product { get; set; }

        public decimal MinimumQty { get; set; }

        public decimal MaximumQty { get; set; }

        public decimal? LastCountQty { get; set; }

        public DateTimeOffset? LastCountDate { get; set; }

        public string LastCountUserName { get; set; }

        public decimal? PreviousCountQty { get; set; }

        public DateTimeOffset? PreviousCountDate { get; set; }

        public DateTimeOffset? LastOrderDate { get; set; }
    }
}
