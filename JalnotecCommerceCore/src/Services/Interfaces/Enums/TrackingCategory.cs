/*
 * Category kinds for tracking events, holding a single ui_action member.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces.Enums
{
    public enum TrackingCategory
    {
        ui_action,
    }
}
