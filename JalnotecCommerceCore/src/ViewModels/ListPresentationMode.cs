/*
 * How a list is laid out, with None as the default value 0.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum ListPresentationMode
    {
        None = 0,
        ListView = 1,
        GridView = 2
    }
}
