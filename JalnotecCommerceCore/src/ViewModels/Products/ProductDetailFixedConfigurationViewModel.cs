/*
 * Bindable holder for one fixed configuration section of a product: the section name and the
 * options listed under it, both assigned from outside with change notifications.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailFixedConfigurationViewModel : MvxViewModel {
        private string sectionName;
        public string SectionName {
            get { return sectionName; }
            set {
                sectionName = value;
                RaisePropertyChanged(() => SectionName);
            }
        }
        
        /// <summary>
        /// Replacing the whole collection raises this notification; adding or removing items inside
        /// it is reported by the collection itself.
        /// </summary>
        private MvxObservableCollection<ConfigSectionOptionDto> options;
        public MvxObservableCollection<ConfigSectionOptionDto> Options {
            get { return options; }
            set {
                options = value;
                RaisePropertyChanged(() => Options);
            }
        }
        
        // Constructors
        public ProductDetailFixedConfigurationViewModel() {
       
        }
    }
}
