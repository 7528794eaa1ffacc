namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// The latest bin notes of the current VMI location. Its data comes from the app, not from the page.
    /// </summary>
    public class RecentBinNoteWidget : Widget
    {
    }
}
