/*
 * Wraps the configuration section view models shown for a product and notifies bound views when
 * the whole list is replaced.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductDetailStandardConfigurationViewModel : MvxViewModel
    {
        /// <summary>
        /// This is null until it is assigned.
        /// </summary>
        private MvxObservableCollection<ProductDetailStandardConfigurationSectionViewModel> sections;

        public MvxObservableCollection<ProductDetailStandardConfigurationSectionViewModel> Sections
        {
            get { return sections; }
            set { sections = value; RaisePropertyChanged(() => Sections); }
        }
    }
}
