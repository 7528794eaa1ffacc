using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// One row of a line's price break table: the quantity range and its price, both as ready-made
    /// text.
    /// </summary>
    public class QuoteLinePricingCellViewModel : MvxViewModel
    {
        private string qty;
        public string Qty
        {
            get => qty;
            set
            {
                qty = value;
                RaisePropertyChanged(() => Qty);
            }
        }

        private string price;
        public string Price
        {
            get => price;
            set
            {
                price = value;
                RaisePropertyChanged(() => Price);
            }
        }
    }
}
