/*
 * Carousel slides in the page content server's shape: each slide's fields sit in a nested Slide
 * object, and they match CarouselSlideWidget's fields under other names.
 */
namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;

    /// <summary>
    /// One carousel slide of a page widget.
    /// </summary>
    public class PageSlide
    {
        /// <summary>
        /// Null here leaves the slide with no image, link or text.
        /// </summary>
        public PageSlideContent Slide { get; set; }
    }

    public class PageSlideContent
    {
        public string Image { get; set; }

        public string Link { get; set; }

        public string Heading { get; set; }

        public string HeadingColor { get; set; }

        public string Subheading { get; set; }

        public string SubheadingColor { get; set; }

        public TextJustification TextAlignment { get; set; }
    }
}
