/*
 * Holds one invoice as plain settable properties with no logic of its own: header fields, money
 * amounts, two address groups and the invoice lines. Each amount comes as a decimal paired with a
 * string ending in Display, and nothing here keeps the two in step, so whoever fills one must fill
 * the other.
 */
namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An invoice of the customer, with its totals and (on the detail call) its lines.
    /// </summary>
    public class Invoice : BaseModel
    {
        public string Id { get; set; }

        public string InvoiceNumber { get; set; }

        /// <summary>
        /// Not nullable, so an unset value is DateTimeOffset's default rather than null, unlike
        /// DueDate.
        /// </summary>
        public DateTimeOffset InvoiceDate { get; set; }

        public DateTimeOffset? DueDate { get; set; }

        public string OrderNumber { get; set; }

        public string CustomerPO { get; set; }

        public string Terms { get; set; }

        public string Status { get; set; }

        /// <summary>True while a balance is left to pay.</summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Kept apart from the amounts; the class never joins the symbol to any value.
        /// </summary>
        public string CurrencySymbol { get; set; }

        public decimal ProductTotal { get; set; }

        public string ProductTotalDisplay { get; set; }

        public decimal DiscountAmount { get; set; }

        public string DiscountAmountDisplay { get; set; }

        public decimal ShippingAndHandling { get; set; }

        public string ShippingAndHandlingDisplay { get; set; }

        public decimal OtherCharges { get; set; }

        public string OtherChargesDisplay { get; set; }

        public decimal TaxAmount { get; set; }

        public string TaxAmountDisplay { get; set; }

        /// <summary>ProductTotal - DiscountAmount + ShippingAndHandling + OtherCharges + TaxAmount.</summary>
        public decimal InvoiceTotal { get; set; }

        public string InvoiceTotalDisplay { get; set; }

        /// <summary>
        /// IsOpen is stored separately and is not derived from this balance here.
        /// </summary>
        public decimal CurrentBalance { get; set; }

        public string CurrentBalanceDisplay { get; set; }

        /// <summary>The ship-to (customer sequence) the invoice belongs to.</summary>
        public string CustomerSequence { get; set; }

        /// <summary>
        /// Two parallel address groups follow, each with company name, two street lines, city,
        /// state and postal code.
        /// </summary>
        public string BTCompanyName { get; set; }

        public string BTAddress1 { get; set; }

        public string BTAddress2 { get; set; }

        public string BTCity { get; set; }

        public string BTState { get; set; }

        public string BTPostalCode { get; set; }

        public string STCompanyName { get; set; }

        public string STAddress1 { get; set; }

        public string STAddress2 { get; set; }

        public string STCity { get; set; }

        public string STState { get; set; }

        public string STPostalCode { get; set; }

        /// <summary>
        /// No initializer, so this stays null until assigned; readers should check for null rather
        /// than expect an empty list.
        /// </summary>
        public List<InvoiceLine> InvoiceLines { get; set; }
    }
}
