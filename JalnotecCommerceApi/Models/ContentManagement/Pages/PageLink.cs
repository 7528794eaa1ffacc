namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;

    /// <summary>
    /// One link of an actions page widget: the action it runs.
    /// </summary>
    public class PageLink
    {
        public ActionsWidget.Action Action { get; set; }
    }
}
