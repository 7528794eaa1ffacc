namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A count of what is in a bin.
    /// </summary>
    public class VmiCountModel
    {
        public Guid Id { get; set; }

        public Guid VmiBinId { get; set; }

        public Guid? ProductId { get; set; }

        public decimal Count { get; set; }

        public string CreatedBy { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }
    }
}
