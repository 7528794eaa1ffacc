namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// The current VMI location, with a way to change it. Its data comes from the app, not from the page.
    /// </summary>
    public class CurrentLocationWidget : Widget
    {
    }
}
