namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// A heading with an optional line of text under it.
    /// </summary>
    public class HeaderWidget : Widget
    {
        public string Title { get; set; }

        public string Subtitle { get; set; }
    }
}
