namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;

    /// <summary>
    /// A content-managed page as the content servers send it. The mobile content server fills
    /// Widgets directly; the page content server sends StatusCode and PageInformation with its
    /// own page widgets, which the app turns into Widgets.
    /// </summary>
    public class PageContentManagement
    {
        public int StatusCode { get; set; }

        public PageInformation PageInformation { get; set; }

        public LocalizedContent TextLocalized { get; set; }

        public List<Widget> Widgets { get; set; }
    }
}
