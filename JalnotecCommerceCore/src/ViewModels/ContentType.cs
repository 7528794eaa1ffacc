/*
 * Pages whose managed content is loaded through IContentConfigurationService.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum ContentType
    {
        Shop,

        SearchLanding,

        Account,

        VmiMain
    }
}
