/*
 * Bindable holder for a product's description HTML; the value is assigned from outside and each
 * assignment notifies the bound view.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailDescriptionViewModel : MvxViewModel {
        // Properties
        private string htmlContent;

        public string HtmlContent {
            get { return htmlContent; }
            set {
                htmlContent = value;
                RaisePropertyChanged(() => HtmlContent);
            }
        }

        // Constructors
        public ProductDetailDescriptionViewModel() {
           
        }
    }
}
