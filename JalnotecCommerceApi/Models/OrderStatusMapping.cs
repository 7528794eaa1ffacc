namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Maps an ERP order status code to the name shown; several codes may share one name.
    /// </summary>
    public class OrderStatusMapping
    {
        public string ErpOrderStatus { get; set; }

        public string DisplayName { get; set; }
    }
}
