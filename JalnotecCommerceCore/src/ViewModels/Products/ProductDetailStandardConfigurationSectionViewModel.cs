/*
 * Holds one named configuration section for a product detail screen: its name, its option records
 * and the chosen option. Each setter raises a property-changed notification on every assignment so
 * bound views refresh.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductDetailStandardConfigurationSectionViewModel : MvxViewModel
    {
        private string sectionName;
        private MvxObservableCollection<ConfigSectionOptionDto> options;
        /// <summary>
        /// This is not checked against Options, so any record or null may be stored.
        /// </summary>
        private ConfigSectionOptionDto selectedOption;

        public string SectionName
        {
            get { return sectionName; }
            set { sectionName = value; RaisePropertyChanged(() => SectionName); }
        }

        public MvxObservableCollection<ConfigSectionOptionDto> Options
        {
            get { return options; }
            set { options = value; RaisePropertyChanged(() => Options); }
        }
        public ConfigSectionOptionDto SelectedOption
        {
            get { return selectedOption; }
            set { selectedOption = value; RaisePropertyChanged(() => SelectedOption); }
        }
    }
}
