/*
 * Holds four price strings for an item-pricing section plus their localized labels. The price
 * strings are stored exactly as given, with no formatting or parsing here, so callers pass
 * finished text. The label properties call Localized on every read and raise no notification. A
 * language change therefore shows only when the view reads them again.
 */
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteLinePricingItemPricesViewModel : MvxViewModel
    {
        private string unitCostDisplay;
        private string listPriceDisplay;
        private string customerPriceDisplay;
        private string minimumPriceDisplay;

        /// <summary>
        /// Each of these four setters stores the text unchanged and raises only its own
        /// notification.
        /// </summary>
        public string UnitCostDisplay
        {
            get { return unitCostDisplay; }
            set
            {
                unitCostDisplay = value;
                RaisePropertyChanged(() => UnitCostDisplay);
            }
        }

        public string ListPriceDisplay
        {
            get { return listPriceDisplay; }
            set
            {
                listPriceDisplay = value;
                RaisePropertyChanged(() => ListPriceDisplay);
            }
        }

        public string CustomerPriceDisplay
        {
            get { return customerPriceDisplay; }
            set
            {
                customerPriceDisplay = value;
                RaisePropertyChanged(() => CustomerPriceDisplay);
            }
        }

        public string MinimumPriceDisplay
        {
            get { return minimumPriceDisplay; }
            set
            {
                minimumPriceDisplay = value;
                RaisePropertyChanged(() => MinimumPriceDisplay);
            }
        }

        /// <summary>
        /// Computed on each read with no backing field, so there is nothing to cache or reset.
        /// </summary>
        public string ItemPricingTitle { get { return LocalizationConstants.Keyword.ItemPricing.Localized(); } }
        public string UnitCostTitle { get { return LocalizationConstants.Keyword.UnitCost.Localized(); } }
        public string ListPriceTitle { get { return LocalizationConstants.Keyword.List.Localized(); } }
        public string CustomerPriceTitle { get { return LocalizationConstants.Keyword.Customer.Localized(); } }
        public string MinimumPriceTitle { get { return LocalizationConstants.Keyword.Minimum.Localized(); } }
        public string QuantityTitle { get { return LocalizationConstants.Keyword.Quantity.Localized(); } }
        public string PriceTitle { get { return LocalizationConstants.Keyword.Price.Localized(); } }
    }
}
