namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// One line of a job quote. QtyOrdered is the quoted job quantity and QtySold what orders
    /// have used of it; generating an order sends the quantities wanted in QtyOrdered.
    /// </summary>
    public class JobQuoteLine : QuoteLine
    {
        public decimal QtySold { get; set; }
    }
}
