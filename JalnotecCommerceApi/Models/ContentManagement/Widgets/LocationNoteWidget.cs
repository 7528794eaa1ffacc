namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// The note of the current VMI location. Its data comes from the app, not from the page.
    /// </summary>
    public class LocationNoteWidget : Widget
    {
    }
}
