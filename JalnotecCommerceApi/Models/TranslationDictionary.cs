namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// The translation of one interface text (keyword: its English text) into a language.
    /// </summary>
    public class TranslationDictionary
    {
        public string Keyword { get; set; }

        public string LanguageCode { get; set; }

        public string Translation { get; set; }
    }

    public class TranslationDictionaryCollectionModel
    {
        public List<TranslationDictionary> TranslationDictionaries { get; set; }
    }
}
