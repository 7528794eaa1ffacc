namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Checkout rules. MaximumDeliveryPeriod is in days (0 = no limit).
    /// </summary>
    public class CartSettings : BaseModel
    {
        public bool CanRequestDeliveryDate { get; set; }

        public int MaximumDeliveryPeriod { get; set; }

        public bool RequiresPoNumber { get; set; }
    }
}
