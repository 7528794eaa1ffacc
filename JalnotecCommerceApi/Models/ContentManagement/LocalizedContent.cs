namespace Jalnotec.Commerce.API.Models.ContentManagement
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Texts of a page or page widget per language. Each member maps a language Id to a value:
    /// plain text for Title, and for Slides and Links a JSON string holding that language's list.
    /// </summary>
    public class LocalizedContent
    {
        public JToken Title { get; set; }

        public JToken Slides { get; set; }

        public JToken Links { get; set; }
    }
}
