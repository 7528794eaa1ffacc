/*
 * Holds the quote-number text for the quote-request confirmation header and raises a change
 * notification whenever the owner assigns it.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteRequestConfirmationHeaderViewModel : MvxViewModel
    {
        private string quoteNumberInfo;
        public string QuoteNumberInfo
        {
            get => quoteNumberInfo;
            set
            {
                quoteNumberInfo = value;
                RaisePropertyChanged(() => QuoteNumberInfo);
            }
        }
    }
}
