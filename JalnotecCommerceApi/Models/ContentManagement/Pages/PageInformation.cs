namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    using System.Collections.Generic;

    /// <summary>
    /// Name, title and type of a page; the page content server also lists the page's widgets here.
    /// </summary>
    public class PageInformation
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public PageType Type { get; set; }

        public List<PageWidget> Widgets { get; set; }
    }
}
