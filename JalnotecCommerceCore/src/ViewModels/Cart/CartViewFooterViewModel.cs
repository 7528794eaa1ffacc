/*
 * Holds the state that a cart footer view binds to: four button captions, four enabled or
 * visibility flags, and four commands that other code assigns. Each caption and flag setter stores
 * the value and then raises a change notification for that property, so bound views update. The
 * commands are plain auto-properties and raise no notification.
 */
using System.Windows.Input;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
    public class CartViewFooterViewModel : MvxViewModel
    {
        private bool isEnabled;
        private string clearCartTitle;
        private string addCartToListTitle;
        private string continueShoppingTitle;
        private string saveOrderTitle;
        private bool noCartFound;
        private bool displayContinueShoppingLink;
        private bool savedOrdersButtonVisible;

        /// <summary>
        /// Setting a command raises no change notification, so a view that has already bound keeps
        /// the earlier command; commands need to be assigned before binding.
        /// </summary>
        public ICommand ContinueShoppingCommand { get; set; }

        public ICommand AddCartToListCommand { get; set; }

        public ICommand ClearCartCommand { get; set; }

        public ICommand SaveOrderCommand { get; set; }

        public bool IsEnabled
        {
            get => this.isEnabled;
            // The notification is raised even when the new value equals the stored one, so a
            // repeated assignment still makes bound views refresh.
            set
            {
                this.isEnabled = value;
                RaisePropertyChanged(() => this.IsEnabled);
            }
        }

        public string ClearCartTitle
        {
            get => this.clearCartTitle;
            set
            {
                this.clearCartTitle = value;
                RaisePropertyChanged(() => this.ClearCartTitle);
            }
        }

        public string AddCartToListTitle
        {
            get => this.addCartToListTitle;
            set
            {
                this.addCartToListTitle = value;
                RaisePropertyChanged(() => this.AddCartToListTitle);
            }
        }

        public string ContinueShoppingTitle
        {
            get => this.continueShoppingTitle;
            set
            {
                this.continueShoppingTitle = value;
                RaisePropertyChanged(() => this.ContinueShoppingTitle);
            }
        }
        public string SaveOrderTitle
        {
            get => this.saveOrderTitle;
            set
            {
                this.saveOrderTitle = value;
                RaisePropertyChanged(() => this.SaveOrderTitle);
            }
        }

        /// <summary>
        /// Nothing here links this flag to IsEnabled or to the visibility flags; the code that sets
        /// them decides how they relate.
        /// </summary>
        public bool NoCartFound
        {
            get => this.noCartFound;
            set
            {
                this.noCartFound = value;
                RaisePropertyChanged(() => this.NoCartFound);
            }
        }

        public bool DisplayContinueShoppingLink
        {
            get => this.displayContinueShoppingLink;
            set
            {
                this.displayContinueShoppingLink = value;
                RaisePropertyChanged(() => this.DisplayContinueShoppingLink);
            }
        }

        public bool SavedOrdersButtonVisible
        {
            get => this.savedOrdersButtonVisible;
            set
            {
                this.savedOrdersButtonVisible = value;
                RaisePropertyChanged(() => this.SavedOrdersButtonVisible);
            }
        }
    }
}
