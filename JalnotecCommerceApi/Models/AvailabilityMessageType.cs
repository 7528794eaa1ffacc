namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Values of AvailabilityDto.MessageType.
    /// </summary>
    public static class AvailabilityMessageType
    {
        public const int None = 0;

        public const int Available = 1;

        public const int OutOfStock = 2;

        public const int LowStock = 3;

        public const int Unavailable = 4;
    }

    /// <summary>
    /// AvailabilityDto.MessageType values as the inventory screens name them.
    /// </summary>
    public static class InventoryAvailabilityMessageType
    {
        public const int None = AvailabilityMessageType.None;

        public const int OutOfStock = AvailabilityMessageType.OutOfStock;
    }

    /// <summary>
    /// AvailabilityDto.MessageType values as the quote screens name them.
    /// </summary>
    public static class ProductAvailabilityMessageType
    {
        public const int None = AvailabilityMessageType.None;

        public const int Unavailable = AvailabilityMessageType.Unavailable;
    }
}
