namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Configuration of the card-tokenising payment page (the app's card entry web view).
    /// </summary>
    public class TokenExDto
    {
        public string TokenExId { get; set; }

        public string Origin { get; set; }

        public string Timestamp { get; set; }

        public string TokenScheme { get; set; }

        public string AuthenticationKey { get; set; }
    }
}
