/*
 * Holds bindable state for the footer under quote line pricing: two commands supplied from
 * outside, their button titles, and whether adding a price break is enabled. Each title is
 * localized lazily on its first read while empty. Assigning null or empty makes the next read fall
 * back to the localized default again.
 */
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteLinePricingFooterViewModel : MvxViewModel
    {
        /// <summary>
        /// Plain auto-properties with no change notification, so assign them before the view binds.
        /// </summary>
        public ICommand AddPriceBreakCommand { get; set; }
        public ICommand ResetCommand { get; set; }
        private string addPriceBreakTitle;
        private bool addPriceBreakEnabled;
        private string resetTitle;

        public string AddPriceBreakTitle
        {
            get
            {
                // Null or empty both trigger the fallback, so an empty title can never be
                // displayed.
                if (string.IsNullOrEmpty(this.addPriceBreakTitle))
                {
                    this.addPriceBreakTitle = LocalizationConstants.Keyword.AddPriceBreak.Localized();
                }
                return this.addPriceBreakTitle;
            }
            set
            {
                this.addPriceBreakTitle = value;
                this.RaisePropertyChanged(() => AddPriceBreakTitle);
            }
        }

        public bool AddPriceBreakEnabled
        {
            get
            {
                return this.addPriceBreakEnabled;
            }
            set
            {
                this.addPriceBreakEnabled = value;
                this.RaisePropertyChanged(() => AddPriceBreakEnabled);
            }
        }

        public string ResetTitle
        {
            get
            {
                if (string.IsNullOrEmpty(this.resetTitle))
                {
                    this.resetTitle = LocalizationConstants.Keyword.Reset.Localized();
                }
                return this.resetTitle;
            }
            set
            {
                this.resetTitle = value;
                this.RaisePropertyChanged(() => ResetTitle);
            }
        }
    }
}
