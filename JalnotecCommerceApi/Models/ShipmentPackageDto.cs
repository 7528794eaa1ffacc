namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A package shipped for an order, with its tracking link.
    /// </summary>
    public class ShipmentPackageDto
    {
        public string Id { get; set; }

        public DateTimeOffset? ShipmentDate { get; set; }

        public string Carrier { get; set; }

        public string ShipVia { get; set; }

        public string TrackingNumber { get; set; }

        public string TrackingUrl { get; set; }

        // Titles the app fills in for the shipment cell.

        public string TrackButtonTitle { get; set; }

        public string ShipDateTitle { get; set; }
    }
}
