namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    public class LanguageCollectionModel
    {
        public List<Language> Languages { get; set; }
    }
}
