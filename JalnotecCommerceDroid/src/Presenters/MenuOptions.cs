namespace Jalnotec.Commerce.Droid.Presenters
{
    /// <summary>
    /// Tab values the presenter compares its current tab id with; a tab id is otherwise the
    /// bottom-navigation item's resource id.
    /// </summary>
    public enum MenuOptions
    {
        /// <summary>
        /// No tab selected yet: the presenter's tab id before any tab is shown.
        /// </summary>
        NONE = 0
    }
}
