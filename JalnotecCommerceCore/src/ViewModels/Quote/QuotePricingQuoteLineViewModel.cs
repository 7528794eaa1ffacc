using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// The product row at the top of the pricing screen: which line is being priced, in what
    /// quantity and unit. The owner sets ProductNumber, since it depends on the app configuration.
    /// </summary>
    public class QuotePricingQuoteLineViewModel : MvxViewModel
    {
        private API.Models.QuoteLine quoteLine;
        private string productNumber;
        private string qtyOrderedDisplay;
        private string unitOfMeasureDisplay;

        /// <summary>
        /// Setting the line rewrites the quantity and unit texts. The unit description wins over
        /// the unit display value when it has text.
        /// </summary>
        public API.Models.QuoteLine QuoteLine
        {
            get => quoteLine;
            set
            {
                quoteLine = value;
                QtyOrderedDisplay = quoteLine == null ? string.Empty : quoteLine.QtyOrdered.ToString("0.##");
                UnitOfMeasureDisplay = !string.IsNullOrWhiteSpace(quoteLine?.UnitOfMeasureDescription)
                    ? quoteLine.UnitOfMeasureDescription
                    : quoteLine?.UnitOfMeasureDisplay;
                RaisePropertyChanged(() => QuoteLine);
            }
        }

        public string ProductNumber
        {
            get => productNumber;
            set
            {
                productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        public string QtyOrderedDisplay
        {
            get => qtyOrderedDisplay;
            set
            {
                qtyOrderedDisplay = value;
                RaisePropertyChanged(() => QtyOrderedDisplay);
            }
        }

        public string UnitOfMeasureDisplay
        {
            get => unitOfMeasureDisplay;
            set
            {
                unitOfMeasureDisplay = value;
                RaisePropertyChanged(() => UnitOfMeasureDisplay);
            }
        }

        public string QTYTitle => LocalizationConstants.Keyword.QTYTitle.Localized();
        public string UoMTitle => LocalizationConstants.Keyword.UnitOfMeasure.Localized();
    }
}
