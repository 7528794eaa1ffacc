namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// A job quote line and the quantity to order of it.
    /// </summary>
    public class JobQuoteLineUpdate
    {
        public string Id { get; set; }

        public decimal QtyOrdered { get; set; }
    }
}
