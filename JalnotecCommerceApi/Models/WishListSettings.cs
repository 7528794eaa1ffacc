/*
 * Wish list options from the store's settings: multiple lists, editing and sharing.
 */
namespace Jalnotec.Commerce.API.Models
{
    public class WishListSettings : BaseModel
    {
        public bool AllowMultipleWishLists { get; set; }

        public bool AllowEditingOfWishLists { get; set; }

        public bool AllowListSharing { get; set; }
    }
}
