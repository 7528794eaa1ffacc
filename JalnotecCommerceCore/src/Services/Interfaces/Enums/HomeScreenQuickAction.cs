/*
 * Home screen quick actions, each tagged with a string identifier through an attribute.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces.Enums
{
    public enum HomeScreenQuickAction
    {
        [HomeScreenQuickAction("quick_order")]
        QuickOrder,
    }
}
