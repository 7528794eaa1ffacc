using System.Collections.Generic;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// The price break table of one quote line, shown by the platform as a pop-up over the screen.
    /// The owning line fills Pricing.
    /// </summary>
    public class QuoteLinePricingViewModel : MvxViewModel
    {
        private readonly IPlatformService platformService;

        private List<QuoteLinePricingCellViewModel> pricing;
        public List<QuoteLinePricingCellViewModel> Pricing
        {
            get => pricing;
            set
            {
                pricing = value;
                RaisePropertyChanged(() => Pricing);
            }
        }

        /// <summary>
        /// Titles are localized on every read and raise no change notification.
        /// </summary>
        public string HeaderTitleLabel => LocalizationConstants.Keyword.QuotedPricing.Localized();
        public string QuantityTitle => LocalizationConstants.Keyword.Quantity.Localized();
        public string PriceTitle => LocalizationConstants.Keyword.Price.Localized();

        public QuoteLinePricingViewModel(IPlatformService platformService)
        {
            this.platformService = platformService;
        }

        /// <summary>
        /// Hands the given table to the platform, which shows it over the current screen.
        /// </summary>
        public void DisplayQuotePricing(QuoteLinePricingViewModel quoteLinePricingViewModel)
        {
            platformService.DisplayQuotePricing(quoteLinePricingViewModel);
        }
    }
}
