/*
 * Holds display-ready text for one quote row. It is filled either from a QuoteDto through
 * MvvmCross Prepare or from a JobQuoteDto through ConvertFromJobQuote. Every text setter raises
 * its own change notification. The type, ship-to, user name and salesperson setters also raise the
 * matching ShouldShow flag, which combines that text with JobQuoteEnabled or IsSalesPerson. Those
 * two flags raise no notification of their own, so set them before filling the row; otherwise the
 * visibility flags are announced with stale values.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.ViewModels;
using System.Globalization;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteItemViewModel : MvxViewModel<QuoteDto>
    {
        private QuoteDto quote;
        /// <summary>
        /// Assigned only by ConvertFromJobQuote; Prepare never touches it, so a row built from a
        /// QuoteDto keeps this null.
        /// </summary>
        private JobQuoteDto jobQuote;
        private string orderDate;
        private string quoteNumber;
        private string expiredDate;
        private string customerName;
        private string statusDisplay;
        private string typeDisplay;
        private string shipToFullAddress;
        private string userNameDisplay;
        private string salesPersonNameDisplay;

        public QuoteDto Quote
        {
            get { return quote; }
            set
            {
                quote = value;
                RaisePropertyChanged(() => Quote);
            }
        }

        public JobQuoteDto JobQuote
        {
            get { return jobQuote; }
            set
            {
                jobQuote = value;
                RaisePropertyChanged(() => JobQuote);
            }
        }

        public string OrderDate
        {
            get { return orderDate; }
            set
            {
                orderDate = value;
                RaisePropertyChanged(() => OrderDate);
            }
        }

        public string QuoteNumber
        {
            get { return quoteNumber; }
            set
            {
                quoteNumber = value;
                RaisePropertyChanged(() => QuoteNumber);
            }
        }

        public string ExpiredDate
        {
            get { return expiredDate; }
            set
            {
                expiredDate = value;
                RaisePropertyChanged(() => ExpiredDate);
            }
        }

        public string CustomerName
        {
            get { return customerName; }
            set
            {
                customerName = value;
                RaisePropertyChanged(() => CustomerName);
            }
        }

        public string StatusDisplay
        {
            get { return statusDisplay; }
            set
            {
                statusDisplay = value;
                RaisePropertyChanged(() => StatusDisplay);
            }
        }

        public string TypeDisplay
        {
            get { return typeDisplay; }
            set
            {
                typeDisplay = value;
                RaisePropertyChanged(() => TypeDisplay);
                RaisePropertyChanged(() => ShouldShowType);
            }
        }

        public string ShipToFullAddress
        {
            get { return shipToFullAddress; }
            set
            {
                shipToFullAddress = value;
                RaisePropertyChanged(() => ShipToFullAddress);
                RaisePropertyChanged(() => ShouldShowShipToFullAddress);
            }
        }

        public string UserNameDisplay
        {
            get { return userNameDisplay; }
            set
            {
                userNameDisplay = value;
                RaisePropertyChanged(() => UserNameDisplay);
                RaisePropertyChanged(() => ShouldShowUserName);
            }
        }
        public string SalesPersonNameDisplay
        {
            get { return salesPersonNameDisplay; }
            set
            {
                salesPersonNameDisplay = value;
                RaisePropertyChanged(() => SalesPersonNameDisplay);
                RaisePropertyChanged(() => ShouldShowSalesPersonName);
            }
        }

        /// <summary>
        /// Plain auto-properties with no notification. The ShouldShow getters below read them on
        /// each access, so a later change is seen only when one of the text setters re-raises its
        /// flag.
        /// </summary>
        public bool JobQuoteEnabled { get; set; }
        public bool IsSalesPerson { get; set; }

        /// <summary>
        /// True only when job quotes are enabled and there is type text. For example,
        /// JobQuoteEnabled false with TypeDisplay "Job" gives false.
        /// </summary>
        public bool ShouldShowType => JobQuoteEnabled && !string.IsNullOrEmpty(TypeDisplay);
        /// <summary>
        /// Ship-to address is for non-salespeople only, while the two name flags below are for
        /// salespeople only. With IsSalesPerson true and SalespersonName empty,
        /// ShouldShowSalesPersonName is false.
        /// </summary>
        public bool ShouldShowShipToFullAddress => !IsSalesPerson && !string.IsNullOrEmpty(ShipToFullAddress);
        public bool ShouldShowUserName => IsSalesPerson && !string.IsNullOrEmpty(UserNameDisplay);
        public bool ShouldShowSalesPersonName => IsSalesPerson && !string.IsNullOrEmpty(SalesPersonNameDisplay);

        /// <summary>
        /// A null item still overwrites Quote with null but leaves every display string at its
        /// previous value.
        /// </summary>
        public override void Prepare(QuoteDto item)
        {
            Quote = item;
            if (Quote != null)
            {
                // A present date becomes the localized "Requested" keyword, a space, and the date
                // in CoreConstants.DateFormatString under the current culture. A missing date
                // yields an empty string rather than the keyword alone; ExpiredDate follows the
                // same rule with "Expires".
                OrderDate = Quote.OrderDate.HasValue ? $"{LocalizationConstants.Keyword.Requested.Localized()} {Quote.OrderDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)}" : string.Empty;
                ExpiredDate = Quote.ExpirationDate.HasValue ? $"{LocalizationConstants.Keyword.Expires.Localized()} {Quote.ExpirationDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)}" : string.Empty;
                StatusDisplay = Quote.StatusDisplay;
                QuoteNumber = Quote.QuoteNumber;
                CustomerName = Quote.CustomerName;
                TypeDisplay = Quote.TypeDisplay;
                ShipToFullAddress = Quote.ShipToFullAddress;
                UserNameDisplay = Quote.UserName;
                SalesPersonNameDisplay = Quote.SalespersonName;
            }
        }

        /// <summary>
        /// Maps a job quote onto the same display fields so one view can show both kinds. Quote is
        /// left unchanged.
        /// </summary>
        public void ConvertFromJobQuote(JobQuoteDto item)
        {
            JobQuote = item;
            if (JobQuote != null)
            {
                OrderDate = JobQuote.OrderDate.HasValue ? $"{LocalizationConstants.Keyword.Requested.Localized()} {JobQuote.OrderDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)}" : string.Empty;
                ExpiredDate = JobQuote.ExpirationDate.HasValue ? $"{LocalizationConstants.Keyword.Expires.Localized()} {JobQuote.ExpirationDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)}" : string.Empty;
                StatusDisplay = JobQuote.StatusDisplay;
                // The job name fills the quote-number slot. UserNameDisplay is not assigned here,
                // so it keeps any earlier value.
                QuoteNumber = JobQuote.JobName;
                CustomerName = JobQuote.CustomerName;
                TypeDisplay = JobQuote.TypeDisplay;
                ShipToFullAddress = JobQuote.ShipToFullAddress;
                SalesPersonNameDisplay = JobQuote.SalespersonName;
            }
        }
    }
}
