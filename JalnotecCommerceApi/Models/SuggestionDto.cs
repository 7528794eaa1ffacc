namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A "did you mean" search text; a higher Score is a closer match.
    /// </summary>
    public class SuggestionDto
    {
        public string Suggestion { get; set; }

        public double Score { get; set; }
    }
}
