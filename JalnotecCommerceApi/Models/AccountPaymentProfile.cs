namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A card saved for the signed-in user. CardNumber is only sent when a card is added (the
    /// token from the card entry form); the server answers with CardNumberEnding.
    /// </summary>
    public class AccountPaymentProfile : BaseModel
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string CardType { get; set; }

        public string CardHolderName { get; set; }

        public string CardNumber { get; set; }

        /// <summary>The last four digits.</summary>
        public string CardNumberEnding { get; set; }

        /// <summary>"MM/YYYY".</summary>
        public string ExpirationDate { get; set; }

        public bool IsDefault { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }
    }
}
