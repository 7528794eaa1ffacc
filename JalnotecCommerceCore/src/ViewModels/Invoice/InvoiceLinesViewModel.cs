/*
 * Formats one invoice line for display. Setting InvoiceLine derives every text except
 * ProductNumber. A null line clears those texts, and QtyInvoiced then becomes an empty string
 * rather than null.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System.Globalization;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using MvvmCross.ViewModels;

    /// <summary>
    /// One invoiced line: product, quantity and unit, unit net price and line total. The owner sets
    /// ProductNumber, since it depends on the app configuration.
    /// </summary>
    public class InvoiceLinesViewModel : MvxViewModel
    {
        /// <summary>
        /// The source line; the strings below are derived from it only when it is set.
        /// </summary>
        private InvoiceLine invoiceLine;
        private string productNumber;
        private string description;
        private string qtyInvoiced;
        private string unitOfMeasure;
        private string unitPrice;
        private string totalPrice;

        public InvoiceLine InvoiceLine
        {
            get => this.invoiceLine;
            set
            {
                this.invoiceLine = value;
                this.Description = value?.Description;
                // The format keeps at most two decimals and drops trailing zeros, using the
                // current culture's separator. For example, 3 shows "3", 2.5 shows "2.5", and
                // 1.256 rounds to "1.26".
                this.QtyInvoiced = value == null ? string.Empty : value.QtyInvoiced.ToString("0.##", CultureInfo.CurrentCulture);
                this.UnitOfMeasure = value?.UnitOfMeasure;
                // Both prices take the display strings already on the line, so no currency
                // formatting happens here.
                this.UnitPrice = value?.UnitNetPriceDisplay;
                this.TotalPrice = value?.TotalNetPriceDisplay;
                this.RaisePropertyChanged(() => this.InvoiceLine);
            }
        }

        /// <summary>
        /// The InvoiceLine setter never touches this, so it keeps its value when the line changes
        /// or is cleared.
        /// </summary>
        public string ProductNumber
        {
            get => this.productNumber;
            set
            {
                this.productNumber = value;
                this.RaisePropertyChanged(() => this.ProductNumber);
            }
        }

        public string Description
        {
            get => this.description;
            set
            {
                this.description = value;
                this.RaisePropertyChanged(() => this.Description);
            }
        }

        public string QtyInvoiced
        {
            get => this.qtyInvoiced;
            set
            {
                this.qtyInvoiced = value;
                this.RaisePropertyChanged(() => this.QtyInvoiced);
            }
        }

        public string UnitOfMeasure
        {
            get => this.unitOfMeasure;
            set
            {
                this.unitOfMeasure = value;
                this.RaisePropertyChanged(() => this.UnitOfMeasure);
            }
        }

        public string UnitPrice
        {
            get => this.unitPrice;
            set
            {
                this.unitPrice = value;
                this.RaisePropertyChanged(() => this.UnitPrice);
            }
        }

        public string TotalPrice
        {
            get => this.totalPrice;
            set
            {
                this.totalPrice = value;
                this.RaisePropertyChanged(() => this.TotalPrice);
            }
        }

        /// <summary>
        /// Titles are localized on every read and raise no change notification.
        /// </summary>
        public string QTYTitle => LocalizationConstants.Keyword.QTYTitle.Localized();
        public string UnitOfMeasureTitle => LocalizationConstants.Keyword.UnitOfMeasure.Localized();
        public string PriceTitle => LocalizationConstants.Keyword.Price.Localized();
        public string TotalTitle => LocalizationConstants.Keyword.Total.Localized();
    }
}
