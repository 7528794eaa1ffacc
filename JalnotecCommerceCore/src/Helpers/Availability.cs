namespace Jalnotec.Commerce.Core.Helpers
{
    /// <summary>
    /// This indentifies the availability of the Product
    /// </summary>
    public enum Availability
    {
        /// <summary>
        /// Values start at 1, so a default zero value matches no member.
        /// </summary>
        InOfStock = 1,

        OutOfStock = 2,

        LowStock = 3,
    }
}
