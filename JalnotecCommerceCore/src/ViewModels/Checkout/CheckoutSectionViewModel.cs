/*
 * Base view model for one section of the checkout screen. Prepare takes the parent checkout view
 * model and keeps it together with its TempCart, which derived sections reach through protected
 * fields. Bindable properties raise a change notification on each assignment. Three virtual hooks
 * for reloading, writing back to the cart and reporting whether data is applied do nothing or
 * return true by default.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using System.ComponentModel;
using MvvmCross.Navigation;
using System.Linq.Expressions;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout
{
    using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo;
    using Cart = Jalnotec.Commerce.API.Models.Cart;

    public class CheckoutSectionViewModel
        : ViewModelBase<CheckoutViewModel>
    {
        /// <summary>
        /// Set from the parent's TempCart in Prepare, so it is null until Prepare runs.
        /// </summary>
        protected Cart cart;
        protected CheckoutViewModel checkoutViewModel;

        private string sectionTitle;
        private bool isRequiredDataEntered;
        private ListViewGroupViewModel sections;
        private bool shouldClearFocus;
       /// <summary>
       /// Derived sections can write this field directly without raising a notification, while the
       /// ShouldReload property setter raises one.
       /// </summary>
       protected bool shouldReload;
        public string SectionTitle
        {
            get => this.sectionTitle;
            set
            {
                this.sectionTitle = value;
                this.RaisePropertyChanged(() => this.SectionTitle);
            }
        }

        /// <summary>
        /// IsRequiredDataEntered raises this event instead of RaisePropertyChanged, so listeners
        /// must subscribe here to see its changes.
        /// </summary>
        public event PropertyChangedEventHandler IsRequiredDataEnteredPropertyChanged;
        public bool IsRequiredDataEntered
        {
            get => this.isRequiredDataEntered;
            set
            {
                // There is no equality check, so the event fires on every assignment, even when
                // the value has not changed.
                this.isRequiredDataEntered = value;
                this.IsRequiredDataEnteredPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsRequiredDataEntered)));
            }
        }

        public ListViewGroupViewModel Sections
        {
            get => this.sections;
            set
            {
                this.sections = value;
                this.RaisePropertyChanged(() => this.Sections);
            }
        }

        public bool ShouldReload
        {
            get => this.shouldReload;
            set
            {
                this.shouldReload = value;
                this.RaisePropertyChanged(() => this.ShouldReload);
            }
        }

		protected FullAddressConverter addressConverter = new FullAddressConverter();

		public CheckoutSectionViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService) 
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }

        public bool ShouldClearFocus
        {
            get => this.shouldClearFocus;
            set
            {
                this.shouldClearFocus = value;
                this.RaisePropertyChanged(() => this.ShouldClearFocus);
            }
        }

        /// <summary>
        /// Must run before any hook that uses cart or checkoutViewModel. A null argument throws
        /// when TempCart is read.
        /// </summary>
        public override void Prepare(CheckoutViewModel checkoutViewModel)
        {
            this.checkoutViewModel = checkoutViewModel;
            this.cart = checkoutViewModel.TempCart;
        }

        public virtual void ReloadData()
        {
        }

        /// <summary>
        /// Does nothing by default, so a section that does not override it leaves the cart
        /// untouched.
        /// </summary>
        public virtual void UpdateCart()
        {
        }

        /// <summary>
        /// Returns true by default, so a section without an override reports its data as applied.
        /// </summary>
        public virtual bool IsDataApplied() => true;
    }
}
