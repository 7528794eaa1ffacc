namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// One carousel slide: an image, an optional link and two lines of text. Colours are hex
    /// strings.
    /// </summary>
    public class CarouselSlideWidget : Widget
    {
        public string ImagePath { get; set; }

        public string Link { get; set; }

        public string PrimaryText { get; set; }

        public string PrimaryTextColorHex { get; set; }

        public string SecondaryText { get; set; }

        public string SecondaryTextColorHex { get; set; }

        public TextJustification TextJustification { get; set; }
    }
}
