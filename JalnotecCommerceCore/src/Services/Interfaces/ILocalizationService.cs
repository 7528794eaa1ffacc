/*
 * Reads, loads, changes and removes the current language; ChangeLanguage reports its outcome as a
 * bool.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using Jalnotec.Commerce.API.Models;
    using System.Threading.Tasks;

    public interface ILocalizationService
    {
        Language GetCurrentLanguage();

        Task LoadCurrentLanguage();

        Task<bool> ChangeLanguage(Language language);

        Task RemoveCurrentLanguage();
    }
}
