/*
 * Carries the style trait view models for a product and raises a property-changed notification
 * when the list reference is replaced.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductDetailStyleTraitsViewModel : MvxViewModel
    {
        private MvxObservableCollection<ProductDetailStyleTraitViewModel> styleTraits;

        public MvxObservableCollection<ProductDetailStyleTraitViewModel> StyleTraits
        {
            get { return styleTraits; }
            set { styleTraits = value; RaisePropertyChanged(() => StyleTraits); }
        }
    }
}
