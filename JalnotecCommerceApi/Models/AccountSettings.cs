/*
 * Carries two account-level switches read from the server, along with BaseModel's extra properties
 * and clone.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Account rules.
    /// </summary>
    public class AccountSettings : BaseModel
    {
        public bool EnableWarehousePickup { get; set; }

        public bool UseEmailAsUserName { get; set; }
    }
}
