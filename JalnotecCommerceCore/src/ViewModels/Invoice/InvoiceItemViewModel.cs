namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System.Globalization;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using MvvmCross.ViewModels;

    /// <summary>
    /// One row of the invoice history: number, date, ship-to and the total, with the open balance
    /// and due date when something is left to pay. Prepare overwrites only the display strings, so
    /// a null invoice leaves the earlier values in place.
    /// </summary>
    public class InvoiceItemViewModel : MvxViewModel<API.Models.Invoice>
    {
        private API.Models.Invoice invoice;
        private string invoiceNumber;
        private string invoiceDate;
        private string dueDate;
        private string shipTo;
        private string total;
        private string balance;
        private bool isOpen;

        public API.Models.Invoice Invoice
        {
            get => this.invoice;
            set
            {
                this.invoice = value;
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

        public string ShipTo
        {
            get => this.shipTo;
            set
            {
                this.shipTo = value;
                this.RaisePropertyChanged(() => this.ShipTo);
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

        public bool IsOpen
        {
            get => this.isOpen;
            set
            {
                this.isOpen = value;
                this.RaisePropertyChanged(() => this.IsOpen);
            }
        }

        /// <summary>
        /// Titles are localized on every read and raise no change notification.
        /// </summary>
        public string TotalTitle => LocalizationConstants.Keyword.Total.Localized();
        public string BalanceTitle => LocalizationConstants.Keyword.Balance.Localized();

        /// <summary>
        /// For example, an invoice due on 7 March 2024 shows "Due 03/07/2024"; with no due date the
        /// text is empty.
        /// </summary>
        public override void Prepare(API.Models.Invoice item)
        {
            this.Invoice = item;
            if (this.Invoice != null)
            {
                this.InvoiceNumber = this.Invoice.InvoiceNumber;
                this.InvoiceDate = this.Invoice.InvoiceDate.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture);
                this.DueDate = this.Invoice.DueDate.HasValue
                    ? $"{LocalizationConstants.Keyword.Due.Localized()} {this.Invoice.DueDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)}"
                    : string.Empty;
                this.ShipTo = this.Invoice.STCompanyName;
                this.Total = this.Invoice.InvoiceTotalDisplay;
                this.Balance = this.Invoice.CurrentBalanceDisplay;
                this.IsOpen = this.Invoice.IsOpen;
            }
        }
    }
}
