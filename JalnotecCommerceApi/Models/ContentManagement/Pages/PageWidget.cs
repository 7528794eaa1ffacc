namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;

    /// <summary>
    /// A widget as the page content server describes it: its type, its fields and its texts per
    /// language.
    /// </summary>
    public class PageWidget
    {
        public string Id { get; set; }

        public WidgetType Type { get; set; }

        public PageWidgetFields PageWidgetFields { get; set; }

        public LocalizedContent TextLocalized { get; set; }
    }
}
