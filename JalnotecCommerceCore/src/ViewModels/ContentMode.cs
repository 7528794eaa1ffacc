/*
 * Whether content comes from preview or live; IContentConfigurationService exposes the current
 * mode.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum ContentMode
    {
        Preview,

        Live
    }
}
