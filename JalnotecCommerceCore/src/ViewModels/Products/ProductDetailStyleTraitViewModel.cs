/*
 * Represents one style trait on a product detail screen: its name, the value view models offered
 * under it, the chosen value and a command that takes a value view model. Every setter stores the
 * value and raises a property-changed notification, even when the value is unchanged.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using static System.Convert;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductDetailStyleTraitViewModel : MvxViewModel
    {
        private string styleTraitName;
        private MvxObservableCollection<ProductDetailStyleValueViewModel> styleValues;
        private ProductDetailStyleValueViewModel selectedStyleValue;
        /// <summary>
        /// This starts null and is set only from outside through the property, so bindings see no
        /// command until then.
        /// </summary>
        private MvxCommand<ProductDetailStyleValueViewModel> selectStyleValueCommand;
        public string StyleTraitName
        {
            get { return styleTraitName; }
            set { styleTraitName = value; RaisePropertyChanged(() => StyleTraitName); }
        }

        public MvxObservableCollection<ProductDetailStyleValueViewModel> StyleValues
        {
            get { return styleValues; }
            set { styleValues = value; RaisePropertyChanged(() => StyleValues); }
        }
        public ProductDetailStyleValueViewModel SelectedStyleValue
        {
            get { return selectedStyleValue; }
            set { selectedStyleValue = value; RaisePropertyChanged(() => SelectedStyleValue); }
        }

        public MvxCommand<ProductDetailStyleValueViewModel> SelectStyleValueCommand
        {
            get { return selectStyleValueCommand; }
            set { selectStyleValueCommand = value; RaisePropertyChanged(() => SelectStyleValueCommand); }
        }
    }
}
