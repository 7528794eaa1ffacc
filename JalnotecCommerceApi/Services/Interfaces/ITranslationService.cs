namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Translations of the app's interface texts.
    /// </summary>
    public interface ITranslationService
    {
        /// <summary>
        /// Translations of the comma-separated keywords into the language: keyword to text, only
        /// the keywords that have a translation. Null on failure.
        /// </summary>
        Task<Dictionary<string, string>> GetTranslations(string languageCode, string keywords);
    }
}
