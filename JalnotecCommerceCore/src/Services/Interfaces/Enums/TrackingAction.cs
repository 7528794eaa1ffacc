/*
 * Action kinds for tracking events, holding a single button_press member.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces.Enums
{
    public enum TrackingAction
    {
        button_press,
    }
}
