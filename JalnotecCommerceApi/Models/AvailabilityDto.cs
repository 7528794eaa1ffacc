namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Stock message for a product or line; MessageType is one of AvailabilityMessageType.
    /// </summary>
    public class AvailabilityDto
    {
        public int MessageType { get; set; }

        public string Message { get; set; }

        public bool RequiresRealTimeInventory { get; set; }
    }
}
