namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A text the store's administrators can change, by name, in one language.
    /// </summary>
    public class SiteMessage
    {
        public string Name { get; set; }

        public string Message { get; set; }

        public string LanguageCode { get; set; }
    }

    public class SiteMessageCollectionModel
    {
        public List<SiteMessage> SiteMessages { get; set; }
    }
}
