namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    /// <summary>
    /// The app screen a page is made for. Read through PageTypeConverter, so an unknown name is
    /// None.
    /// </summary>
    public enum PageType
    {
        None,
        Shop,
        Search,
        Account,
        VmiMain
    }
}
