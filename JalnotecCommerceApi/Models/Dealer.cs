namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A dealer that sells the store's products, with where it is and how far from the point
    /// searched (miles).
    /// </summary>
    public class Dealer
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Phone { get; set; }

        /// <summary>Opening hours and notes as HTML.</summary>
        public string HtmlContent { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Distance { get; set; }
    }
}
