/*
 * Lists invoice sort choices, each pairing a display label and a sort field name with a direction
 * through SortOrderLocalize. Every field appears twice, descending first, so each field's pair of
 * members sits together. Reordering members changes their numeric values and the default value.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using Jalnotec.Commerce.Core.Helpers;

    public enum InvoiceSortOrder
    {
        /// <summary>
        /// Being first, this member is the default value 0, so an unset sort orders invoice dates
        /// descending, latest first.
        /// </summary>
        [SortOrderLocalize("Date", "InvoiceDate", SortDirection.Descending)]
        InvoiceDateDescending,

        [SortOrderLocalize("Date", "InvoiceDate", SortDirection.Ascending)]
        InvoiceDateAscending,

        [SortOrderLocalize("Invoice Number", "InvoiceNumber", SortDirection.Descending)]
        InvoiceNumberDescending,

        [SortOrderLocalize("Invoice Number", "InvoiceNumber", SortDirection.Ascending)]
        InvoiceNumberAscending,

        [SortOrderLocalize("Due Date", "DueDate", SortDirection.Descending)]
        DueDateDescending,

        [SortOrderLocalize("Due Date", "DueDate", SortDirection.Ascending)]
        DueDateAscending,

        /// <summary>
        /// The label covers both ship-to and pick-up, while the sort field stays STCompanyName.
        /// </summary>
        [SortOrderLocalize("Ship To / Pick Up", "STCompanyName", SortDirection.Descending)]
        STCompanyNameDescending,

        [SortOrderLocalize("Ship To / Pick Up", "STCompanyName", SortDirection.Ascending)]
        STCompanyNameAscending,

        [SortOrderLocalize("PO Number", "CustomerPO", SortDirection.Descending)]
        CustomerPODescending,

        [SortOrderLocalize("PO Number", "CustomerPO", SortDirection.Ascending)]
        CustomerPOAscending,

        [SortOrderLocalize("Terms", "Terms", SortDirection.Descending)]
        TermsDescending,

        [SortOrderLocalize("Terms", "Terms", SortDirection.Ascending)]
        TermsAscending,

        [SortOrderLocalize("Total", "InvoiceTotal", SortDirection.Descending)]
        InvoiceTotalDescending,

        [SortOrderLocalize("Total", "InvoiceTotal", SortDirection.Ascending)]
        InvoiceTotalAscending,

        /// <summary>
        /// Balance sorts on CurrentBalance, not on the InvoiceTotal field used for Total.
        /// </summary>
        [SortOrderLocalize("Balance", "CurrentBalance", SortDirection.Descending)]
        CurrentBalanceDescending,

        [SortOrderLocalize("Balance", "CurrentBalance", SortDirection.Ascending)]
        CurrentBalanceAscending,
    }
}
