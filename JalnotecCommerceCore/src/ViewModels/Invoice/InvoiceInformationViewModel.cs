/*
 * Turns one invoice into the display strings for the invoice detail header. The Invoice setter is
 * the only place these strings are derived. Each derived property raises its own change first, and
 * Invoice raises its change last.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using MvvmCross.ViewModels;

    /// <summary>
    /// The head of the invoice detail: numbers, dates, status, terms and both addresses. Setting
    /// Invoice rewrites every text; a null invoice clears them.
    /// </summary>
    public class InvoiceInformationViewModel : MvxViewModel
    {
        /// <summary>
        /// Holds the source invoice. The strings below are formatted copies of its values, so
        /// changing this invoice object without setting it again leaves them unchanged.
        /// </summary>
        private API.Models.Invoice invoice;
        private string invoiceNumber;
        private string invoiceDate;
        private string dueDate;
        private string status;
        private string orderNumber;
        private string poNumber;
        private string terms;
        private string billingAddress;
        private string shippingAddress;

        public API.Models.Invoice Invoice
        {
            get => this.invoice;
            set
            {
                this.invoice = value;
                this.InvoiceNumber = value?.InvoiceNumber;
                // The invoice date is formatted without a null check, unlike the due date. Only a
                // null invoice gives an empty string here.
                this.InvoiceDate = value == null ? string.Empty : value.InvoiceDate.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture);
                // A missing due date, like a missing invoice, gives an empty string rather than
                // null.
                this.DueDate = value?.DueDate == null ? string.Empty : value.DueDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture);
                this.Status = value?.Status;
                this.OrderNumber = value?.OrderNumber;
                this.PONumber = value?.CustomerPO;
                this.Terms = value?.Terms;
                // The bill-to and ship-to addresses go through the same formatter, one using the
                // BT fields and the other the ST fields.
                this.BillingAddress = value == null ? string.Empty : FormatAddress(value.BTCompanyName, value.BTAddress1, value.BTAddress2, value.BTCity, value.BTState, value.BTPostalCode);
                this.ShippingAddress = value == null ? string.Empty : FormatAddress(value.STCompanyName, value.STAddress1, value.STAddress2, value.STCity, value.STState, value.STPostalCode);
                this.RaisePropertyChanged(() => this.Invoice);
            }
        }

        public string InvoiceNumber
        {
            get => this.invoiceNumber;
            set
            {
                this.invoiceNumber = value;
                this.RaisePropertyChanged(() => this.InvoiceNumber);
            }
        }

        public string InvoiceDate
        {
            get => this.invoiceDate;
            set
            {
                this.invoiceDate = value;
                this.RaisePropertyChanged(() => this.InvoiceDate);
            }
        }

        public string DueDate
        {
            get => this.dueDate;
            set
            {
                this.dueDate = value;
                this.RaisePropertyChanged(() => this.DueDate);
            }
        }

        public string Status
        {
            get => this.status;
            set
            {
                this.status = value;
                this.RaisePropertyChanged(() => this.Status);
            }
        }

        public string OrderNumber
        {
            get => this.orderNumber;
            set
            {
                this.orderNumber = value;
                this.RaisePropertyChanged(() => this.OrderNumber);
            }
        }

        public string PONumber
        {
            get => this.poNumber;
            set
            {
                this.poNumber = value;
                this.RaisePropertyChanged(() => this.PONumber);
            }
        }

        public string Terms
        {
            get => this.terms;
            set
            {
                this.terms = value;
                this.RaisePropertyChanged(() => this.Terms);
            }
        }

        public string BillingAddress
        {
            get => this.billingAddress;
            set
            {
                this.billingAddress = value;
                this.RaisePropertyChanged(() => this.BillingAddress);
            }
        }

        public string ShippingAddress
        {
            get => this.shippingAddress;
            set
            {
                this.shippingAddress = value;
                this.RaisePropertyChanged(() => this.ShippingAddress);
            }
        }

        /// <summary>
        /// Titles are localized on every read and raise no change notification.
        /// </summary>
        public string InvoiceNumberTitle => LocalizationConstants.Keyword.InvoiceNumber.Localized();
        public string InvoiceDateTitle => LocalizationConstants.Keyword.InvoiceDate.Localized();
        public string DueDateTitle => LocalizationConstants.Keyword.DueDate.Localized();
        public string StatusTitle => LocalizationConstants.Keyword.Status.Localized();
        public string OrderNumberTitle => LocalizationConstants.Keyword.OrderNumber.Localized();
        public string PONumberTitle => LocalizationConstants.Keyword.PONumber.Localized();
        public string TermsTitle => LocalizationConstants.Keyword.Terms.Localized();
        public string BillingAddressTitle => LocalizationConstants.Keyword.BillingAddress.Localized();
        public string ShippingAddressTitle => LocalizationConstants.Keyword.ShippingAddress.Localized();

        /// <summary>
        /// One line per part that has text: company, street lines, then "City, State PostalCode".
        /// </summary>
        private static string FormatAddress(string companyName, string address1, string address2, string city, string state, string postalCode)
        {
            // Joins the city and state with a comma, then adds the postal code after a space,
            // skipping blank parts at each step. Example: city "A", a blank state and postal code
            // "P" give "A P"; if all three are blank, the city line is empty.
            var cityLine = string.Join(" ", new[] { string.Join(", ", new[] { city, state }.Where(o => !string.IsNullOrWhiteSpace(o))), postalCode }.Where(o => !string.IsNullOrWhiteSpace(o)));
            var lines = new List<string> { companyName, address1, address2, cityLine };
            // Blank lines are dropped, so an address with only a company name is one line and a
            // fully blank address is an empty string.
            return string.Join("\n", lines.Where(o => !string.IsNullOrWhiteSpace(o)));
        }
    }
}
