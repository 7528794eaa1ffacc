namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// The user's recent searches; ItemsCount is how many are kept and shown.
    /// </summary>
    public class SearchHistoryWidget : Widget
    {
        public const int DefaultItemsCount = 5;

        public string Title { get; set; }

        public int ItemsCount { get; set; } = DefaultItemsCount;
    }
}
