namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// The most recent orders, narrowed to the current location on the VMI page. Its data comes from the app, not from the page.
    /// </summary>
    public class PreviousOrdersWidget : Widget
    {
    }
}
