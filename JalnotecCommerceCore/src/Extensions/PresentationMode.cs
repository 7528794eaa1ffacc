namespace Jalnotec.Commerce.Core.Extensions
{
    /// <summary>
    /// This indentifies the mode in which a Page should be presented
    /// </summary>
    public enum PresentationMode
    {
        /// <summary>
        /// Default Mode in upon app start, it means that the Page should be shown at the root of the app
        /// </summary>
        Root,

        /// <summary>
        /// Any presentation other than the app root.
        /// </summary>
        Default
    }
}
