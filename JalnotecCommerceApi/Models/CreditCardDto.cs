namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A card entered at checkout; CardNumber and SecurityCode hold the tokens from the card
    /// entry form.
    /// </summary>
    public class CreditCardDto
    {
        public string CardType { get; set; }

        public string CardHolderName { get; set; }

        public string CardNumber { get; set; }

        public string SecurityCode { get; set; }

        public int ExpirationMonth { get; set; }

        public int ExpirationYear { get; set; }
    }
}
