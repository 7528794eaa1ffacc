namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A shipping carrier and the services (ship vias) it offers.
    /// </summary>
    public class CarrierDto
    {
        public Guid? Id { get; set; }

        public string Description { get; set; }

        public IList<ShipViaDto> ShipVias { get; set; }
    }
}
