/*
 * Horizontal alignment of a carousel slide's two lines of text.
 */
namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    public enum TextJustification
    {
        Left,
        Center,
        Right
    }
}
