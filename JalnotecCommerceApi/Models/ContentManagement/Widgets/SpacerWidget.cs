namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// Empty space between widgets. BackgroundColor is bare hex AARRGGBB; empty means the app's
    /// spacer colour.
    /// </summary>
    public class SpacerWidget : Widget
    {
        public int? Height { get; set; }

        public string BackgroundColor { get; set; }
    }
}
