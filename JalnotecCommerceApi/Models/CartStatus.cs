namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Cart.Status values (sent and read as their names).
    /// </summary>
    public enum CartStatus
    {
        Cart,
        Saved,
        Submitted,
        AwaitingApproval,
        Requisition
    }
}
