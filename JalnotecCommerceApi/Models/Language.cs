namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A language the website offers.
    /// </summary>
    public class Language : BaseModel
    {
        public string Id { get; set; }

        public string LanguageCode { get; set; }

        public string Description { get; set; }

        public bool IsDefault { get; set; }
    }
}
