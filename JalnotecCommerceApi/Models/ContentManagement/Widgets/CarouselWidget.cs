namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    using System.Collections.Generic;

    /// <summary>
    /// Image carousel; its slides are the child widgets. Speeds are in seconds.
    /// </summary>
    public class CarouselWidget : Widget
    {
        public float TimerSpeed { get; set; }

        public float AnimationSpeed { get; set; }

        public List<CarouselSlideWidget> ChildWidgets { get; set; }
    }
}
