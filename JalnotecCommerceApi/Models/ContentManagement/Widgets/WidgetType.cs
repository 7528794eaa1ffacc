namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// Kinds of widget the content servers send. Read through PageWidgetTypeConverter and
    /// WidgetConverter, so an unknown name is None.
    /// </summary>
    public enum WidgetType
    {
        None,
        Carousel,
        CarouselSlide,
        Actions,
        ProductCarousel,
        SearchHistory,
        Spacer,
        Header,
        PreviousOrders,
        CurrentLocation,
        LocationNote,
        RecentBinNote
    }
}
