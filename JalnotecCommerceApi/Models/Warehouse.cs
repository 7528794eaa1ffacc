namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A warehouse customers can pick up from. Distance (miles) is from the point searched.
    /// </summary>
    public class Warehouse
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Phone { get; set; }

        public string Hours { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Distance { get; set; }
    }
}
