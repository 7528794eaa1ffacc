namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// QuoteDto.Status and QuoteLine.Status values (sent and read as their names).
    /// </summary>
    public enum QuoteStatus
    {
        /// <summary>A line still in the live cart (the cart's own status).</summary>
        Cart,

        /// <summary>A sales rep's quote being prepared for a user.</summary>
        Draft,

        /// <summary>Sent by the buyer; the sales rep prices it.</summary>
        Submitted,

        /// <summary>Asked for and not yet priced.</summary>
        Requested,

        /// <summary>Priced by the sales rep, not yet sent to the buyer.</summary>
        Pending,

        /// <summary>Priced lines approved for the buyer.</summary>
        Approved,

        /// <summary>Sent to the buyer, who may accept or decline it.</summary>
        AwaitingApproval,

        /// <summary>A sales rep's own quote sent to the buyer to accept or decline.</summary>
        Proposed,

        /// <summary>Declined by the buyer.</summary>
        Declined,

        /// <summary>A job quote the buyer accepted: an active job that orders are made from.</summary>
        JobAccepted
    }
}
