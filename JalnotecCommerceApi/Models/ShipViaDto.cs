namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A shipping service of a carrier.
    /// </summary>
    public class ShipViaDto
    {
        public Guid Id { get; set; }

        public string Description { get; set; }

        public bool IsDefault { get; set; }
    }
}
