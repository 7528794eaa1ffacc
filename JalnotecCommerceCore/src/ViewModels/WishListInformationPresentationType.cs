namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// This indentifies the mode for which the WishList Information should be presented
    /// </summary>
    public enum WishListInformationPresentationType
    {
        /// <summary>
        /// This mode is used when you want to select a wish list while creating a new product in a list
        /// </summary>
        Information,

        /// <summary>
        /// This mode is used when you want to create a new wish list
        /// </summary>
        CreateNewList,
    }
}
