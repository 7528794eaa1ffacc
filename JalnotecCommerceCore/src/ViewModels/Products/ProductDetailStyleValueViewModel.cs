/*
 * Wraps one style value record with its display text and two flags: whether it can be chosen and
 * whether it is chosen. Each assignment notifies bindings.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductDetailStyleValueViewModel : MvxViewModel
    {
        private StyleValue styleValue;
        private string displayName;
        private bool isAvailable;
        private bool isSelected;

        public StyleValue StyleValue
        {
            get { return styleValue; }
            set { styleValue = value; RaisePropertyChanged(() => StyleValue); }
        }
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; RaisePropertyChanged(() => DisplayName); }
        }
        public bool IsAvailable
        {
            get { return isAvailable; }
            set { isAvailable = value; RaisePropertyChanged(() => IsAvailable); }
        }

        /// <summary>
        /// This is set apart from the parent trait's SelectedStyleValue, and nothing in this class
        /// keeps the two in step.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; RaisePropertyChanged(() => IsSelected); }
        }
    }
}
