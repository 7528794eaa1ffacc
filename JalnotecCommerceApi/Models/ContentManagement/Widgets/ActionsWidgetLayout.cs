/*
 * How an actions widget arranges its actions on screen.
 */
namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    public enum ActionsWidgetLayout
    {
        List,
        Grid
    }
}
