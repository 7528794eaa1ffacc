namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// The visitor's session on the store: who is signed in, the bill-to/ship-to in use, the
    /// fulfillment method and the language.
    /// </summary>
    public class Session : BaseModel
    {
        public bool IsAuthenticated { get; set; }

        public string UserName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsSalesPerson { get; set; }

        public BillTo BillTo { get; set; }

        public ShipTo ShipTo { get; set; }

        /// <summary>"Ship" or "PickUp".</summary>
        public string FulfillmentMethod { get; set; }

        public Warehouse PickUpWarehouse { get; set; }

        public Language Language { get; set; }
    }
}
