/*
 * Turns one invoice into the display strings shown in an invoice totals block. Assigning Invoice
 * fills all seven value properties at once from the invoice's display texts, and each of them
 * raises its own change notification. Invoice itself is announced last. The row titles come from
 * localization on every read and do not depend on the invoice.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using MvvmCross.ViewModels;

    /// <summary>
    /// The totals of an invoice. A zero discount, shipping or other charge shows an empty text, and
    /// the discount is shown negative.
    /// </summary>
    public class InvoiceSummaryViewModel : MvxViewModel
    {
        private API.Models.Invoice invoice;
        private string subtotal;
        private string discount;
        private string shippingHandling;
        private string otherCharges;
        private string tax;
        private string total;
        private string balance;

        public API.Models.Invoice Invoice
        {
            get => this.invoice;
            set
            {
                // The field is stored first, so a handler for any of the row notifications below
                // that reads Invoice already sees the new value.
                this.invoice = value;
                // With a null invoice, Subtotal, Tax, Total and Balance become null, while
                // Discount, ShippingHandling and OtherCharges become empty strings.
                this.Subtotal = value?.ProductTotalDisplay;
                // The zero test uses the decimal amount, not its text, so an amount of 0.00 also
                // counts as zero. For a nonzero discount whose display text is "$5.00", the row
                // shows "-$5.00".
                this.Discount = value == null || value.DiscountAmount == decimal.Zero ? string.Empty : "-" + value.DiscountAmountDisplay;
                // Only these three optional charges are blanked at zero; a zero subtotal, tax,
                // total or balance still shows its display text.
                this.ShippingHandling = value == null || value.ShippingAndHandling == decimal.Zero ? string.Empty : value.ShippingAndHandlingDisplay;
                this.OtherCharges = value == null || value.OtherCharges == decimal.Zero ? string.Empty : value.OtherChargesDisplay;
                this.Tax = value?.TaxAmountDisplay;
                this.Total = value?.InvoiceTotalDisplay;
                this.Balance = value?.CurrentBalanceDisplay;
                // Raised after every row is updated, so a listener of Invoice finds all the rows
                // consistent with it.
                this.RaisePropertyChanged(() => this.Invoice);
            }
        }

        public string Subtotal
        {
            get => this.subtotal;
            set
            {
                this.subtotal = value;
                this.RaisePropertyChanged(() => this.Subtotal);
            }
        }

        public string Discount
        {
            get => this.discount;
            set
            {
                this.discount = value;
                this.RaisePropertyChanged(() => this.Discount);
            }
        }

        public string ShippingHandling
        {
            get => this.shippingHandling;
            set
            {
                this.shippingHandling = value;
                this.RaisePropertyChanged(() => this.ShippingHandling);
            }
        }

        public string OtherCharges
        {
            get => this.otherCharges;
            set
            {
                this.otherCharges = value;
                this.RaisePropertyChanged(() => this.OtherCharges);
            }
        }

        public string Tax
        {
            get => this.tax;
            set
            {
                this.tax = value;
                this.RaisePropertyChanged(() => this.Tax);
            }
        }

        public string Total
        {
            get => this.total;
            set
            {
                this.total = value;
                this.RaisePropertyChanged(() => this.Total);
            }
        }

        public string Balance
        {
            get => this.balance;
            set
            {
                this.balance = value;
                this.RaisePropertyChanged(() => this.Balance);
            }
        }

        /// <summary>
        /// Titles are localized on every read and raise no change notification.
        /// </summary>
        public string SubtotalTitle => LocalizationConstants.Keyword.Subtotal.Localized();
        public string DiscountTitle => LocalizationConstants.Keyword.Discounts.Localized();
        public string ShippingHandlingTitle => LocalizationConstants.Keyword.ShippingHandling.Localized();
        public string OtherChargesTitle => LocalizationConstants.Keyword.OtherCharges.Localized();
        public string TaxTitle => LocalizationConstants.Keyword.Tax.Localized();
        public string TotalTitle => LocalizationConstants.Keyword.Total.Localized();
        public string BalanceTitle => LocalizationConstants.Keyword.Balance.Localized();
    }
}
