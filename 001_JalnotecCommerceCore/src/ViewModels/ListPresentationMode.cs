namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum ListPresentationMode
    {
        /// <summary>
        /// Values start at 1.
        /// </summary>
        ListView = 1,
        GridView = 2
    }
}
