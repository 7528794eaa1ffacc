namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// CSS styles the card-tokenising payment page applies to its fields.
    /// </summary>
    public class TokenExStyleDto
    {
        public string Base { get; set; }

        public string Focus { get; set; }

        public string Error { get; set; }

        public string Cvv { get; set; }
    }
}
