/*
 * Presents one job quote line for display and for entering an order quantity in the MvvmCross UI.
 * Assigning JobQuoteLine, normally through Prepare, derives the product number, price text, unit
 * of measure text and three labelled quantity strings, and each of these raises PropertyChanged
 * for bound views. The view reports typed quantities through InitiateChangeInQuantity. That method
 * stores the number, checks it against the quantity still open on the line, and raises
 * JobQuoteLineUpdateHandler so an owner can react. JobQuoteLineAction opens a one-item tool menu
 * through the platform service.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    using System;
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Extensions;
    using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using LocalizationConstants = Jalnotec.Commerce.Core.Services.Constants.LocalizationConstants;
    using System.Linq.Expressions;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using ILocalStorageService = Jalnotec.Commerce.API.Services.Interfaces.ILocalStorageService;

    /// <summary>
    /// Defines the <see cref="JobQuoteLineViewModel" />.
    /// </summary>
    public class JobQuoteLineViewModel : ViewModelBase<JobQuoteLine>
    {
        #region Fields

        /// <summary>
        /// Backing store for JobQuoteLine. Assign the line through the property so the derived
        /// display texts and the validity flag are recomputed together.
        /// </summary>
        private JobQuoteLine jobQuoteLine;

        private string productNumber;

        private string priceValueText;

        private string selectedUnitOfMeasureValueText;

        private string jobQtyValueText;

        private string purchasedQtyValueText;

        private string qtyRemainingValueText;

        private bool isEnableEditQuantity;

        private string itemMenuLabel;

        private bool showItemMenuButton;

        private bool isSalePerson;

        /// <summary>
        /// Last quantity accepted by InitiateChangeInQuantity. It starts at 0 and is not cleared
        /// when a different line is assigned.
        /// </summary>
        private int jobOrderQty;

        /// <summary>
        /// Becomes false when JobOrderQty is zero, negative or above the open quantity, and is
        /// reset to true whenever a line is assigned.
        /// </summary>
        private bool isValidJobOrderQty;

        /// <summary>
        /// Created on the first read of JobQuoteLineAction and reused afterwards, so bindings
        /// always see the same command instance.
        /// </summary>
        private MvxCommand<object> jobQuoteLineAction;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobQuoteLineViewModel"/> class.
        /// </summary>
        /// <param name="platformService">The platform service.</param>
        /// <param name="websiteService">The website service.</param>
        /// <param name="appConfigurationService">App configuration.</param>
        /// <param name="trackingService">The tracking service.</param>
        /// <param name="clientService">The client service.</param>
        /// <param name="deviceService">The device service.</param>
        /// <param name="networkService">The network service.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="cartLineService">The cart line service.</param>
        /// <param name="localStorageService">The Local Storage service.</param>
        /// <param name="settingsService">The settings service.</param>
        public JobQuoteLineViewModel(
            IPlatformService platformService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
            : base(
                websiteService,
                appConfigurationService,
                trackingService,
                clientService,
                deviceService,
                networkService,
                platformService,
                navigationService,
                cartLineService,
                localStorageService,
                settingsService)
        {
        }


        /// <summary>
        /// Defines the JobQuoteLineUpdateHandler.
        /// </summary>
        public event EventHandler JobQuoteLineUpdateHandler;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the JobQuoteLine.
        /// </summary>
        public JobQuoteLine JobQuoteLine
        {
            get => this.jobQuoteLine;
            set
            {
                this.jobQuoteLine = value;
                // A newly assigned line starts without a validation error, whatever the previous
                // JobOrderQty was.
                this.IsValidJobOrderQty = true;
                // The product number is resolved from the line using the app setting that decides
                // whether the product code serves as the number.
                this.ProductNumber = this.jobQuoteLine.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber);

                this.RaisePropertyChanged(() => this.JobQuoteLine);
                if (this.jobQuoteLine != null)
                {
                    // Lines flagged QuoteRequired show the localized requires-quote text in place
                    // of the price taken from Pricing.
                    this.PriceValueText = this.jobQuoteLine != null && this.jobQuoteLine.QuoteRequired ? LocalizationConstants.Keyword.RequiresQuote.Localized() : this.jobQuoteLine.Pricing.GetPriceValue();
                    // A non-blank UnitOfMeasureDescription is preferred over UnitOfMeasureDisplay.
                    // The chosen text is passed to Pricing.GetUnitOfMeasure together with the
                    // realtime-pricing setting.
                    var unitOfMeasure = !string.IsNullOrWhiteSpace(this.jobQuoteLine.UnitOfMeasureDescription) ? this.jobQuoteLine.UnitOfMeasureDescription : this.jobQuoteLine.UnitOfMeasureDisplay;
                    this.SelectedUnitOfMeasureValueText = this.jobQuoteLine.Pricing.GetUnitOfMeasure(this.appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure, unitOfMeasure);
                }

                // The {1:#,0} format groups thousands and shows no decimals, so under an en-US
                // culture a QtyOrdered of 1234 renders as the label followed by " : 1,234".
                this.JobQtyValueText = string.Format("{0} : {1:#,0}", LocalizationConstants.Keyword.JobQty.Localized(), this.jobQuoteLine?.QtyOrdered);
                this.PurchasedQtyValueText = string.Format("{0} : {1:#,0}", LocalizationConstants.Keyword.PurchasedQty.Localized(), this.jobQuoteLine?.QtySold);
                // Remaining is QtyOrdered minus QtySold; for example, 10 ordered and 4 sold shows
                // 6. InitiateChangeInQuantity uses this same figure as its upper bound.
                this.QtyRemainingValueText = string.Format("{0} : {1:#,0}", LocalizationConstants.Keyword.QtyRemaining.Localized(), this.jobQuoteLine?.QtyOrdered - this.jobQuoteLine?.QtySold);
            }
        }
        /// <summary>
        /// Gets or sets the ProductNumber.
        /// </summary>
        public string ProductNumber
        {
            get => this.productNumber;
            set
            {
                this.productNumber = value;
                this.RaisePropertyChanged(() => this.ProductNumber);
            }
        }

        /// <summary>
        /// Gets or sets the PriceValueText.
        /// </summary>
        public string PriceValueText
        {
            get => this.priceValueText;
            set
            {
                this.priceValueText = value;
                this.RaisePropertyChanged(() => this.PriceValueText);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedUnitOfMeasureValueText.
        /// </summary>
        public string SelectedUnitOfMeasureValueText
        {
            get => this.selectedUnitOfMeasureValueText;
            set
            {
                this.selectedUnitOfMeasureValueText = value;
                this.RaisePropertyChanged(() => this.SelectedUnitOfMeasureValueText);
            }
        }

        /// <summary>
        /// Gets or sets the JobQtyValueText.
        /// </summary>
        public string JobQtyValueText
        {
            get => this.jobQtyValueText;
            set
            {
                this.jobQtyValueText = value;
                this.RaisePropertyChanged(() => this.JobQtyValueText);
            }
        }

        /// <summary>
        /// Gets or sets the PurchasedQtyValueText.
        /// </summary>
        public string PurchasedQtyValueText
        {
            get => this.purchasedQtyValueText;
            set
            {
                this.purchasedQtyValueText = value;
                this.RaisePropertyChanged(() => this.PurchasedQtyValueText);
            }
        }

        /// <summary>
        /// Gets or sets the QtyRemainingValueText.
        /// </summary>
        public string QtyRemainingValueText
        {
            get => this.qtyRemainingValueText;
            set
            {
                this.qtyRemainingValueText = value;
                this.RaisePropertyChanged(() => this.QtyRemainingValueText);
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether IsEnableEditQuantity.
        /// </summary>
        public bool IsEnableEditQuantity
        {
            get => this.isEnableEditQuantity;
            set
            {
                this.isEnableEditQuantity = value;
                this.RaisePropertyChanged(() => this.IsEnableEditQuantity);
            }
        }

        /// <summary>
        /// Gets or sets the ItemMenuLabel.
        /// </summary>
        public string ItemMenuLabel
        {
            get
            {
                // An unset or empty label falls back to the localized show-line-notes text and
                // caches it, so assigning an empty string brings back the default on the next
                // read.
                if (string.IsNullOrEmpty(this.itemMenuLabel))
                {
                    this.itemMenuLabel = LocalizationConstants.Keyword.ShowLineNotes.Localized();
                }

                return this.itemMenuLabel;
            }

            set
            {
                this.itemMenuLabel = value;
                this.RaisePropertyChanged(() => this.ItemMenuLabel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowItemMenuButton.
        /// </summary>
        public bool ShowItemMenuButton
        {
            get => this.showItemMenuButton;
            set
            {
                this.showItemMenuButton = value;
                this.RaisePropertyChanged(() => this.ShowItemMenuButton);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSalePerson.
        /// </summary>
        public bool IsSalePerson
        {
            get => this.isSalePerson;
            set
            {
                this.isSalePerson = value;
                this.RaisePropertyChanged(() => this.IsSalePerson);
            }
        }

        /// <summary>
        /// Gets or sets the JobOrderQty.
        /// </summary>
        public int JobOrderQty
        {
            get => this.jobOrderQty;
            set
            {
                this.jobOrderQty = value;
                this.RaisePropertyChanged(() => this.JobOrderQty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsValidJobOrderQty.
        /// </summary>
        public bool IsValidJobOrderQty
        {
            get => this.isValidJobOrderQty;
            set
            {
                this.isValidJobOrderQty = value;
                this.RaisePropertyChanged(() => this.IsValidJobOrderQty);
            }
        }

        /// <summary>
        /// Gets the MyPartNumberTitle.
        /// </summary>
        public string MyPartNumberTitle => LocalizationConstants.Keyword.MyPartNumberSign.Localized() + " :";

        /// <summary>
        /// Gets the MFGNumberTitle.
        /// </summary>
        public string MFGNumberTitle => LocalizationConstants.Keyword.MFGNumberSign.Localized() + " :";

        /// <summary>
        /// Gets the OrderQTYTitle.
        /// </summary>
        public string OrderQTYTitle => LocalizationConstants.Keyword.OrderQty.Localized();

        /// <summary>
        /// Gets the JobQtyTitle.
        /// </summary>
        public string JobQtyTitle => LocalizationConstants.Keyword.JobQty.Localized();

        /// <summary>
        /// Gets the PurchasedQtyTitle.
        /// </summary>
        public string PurchasedQtyTitle => LocalizationConstants.Keyword.PurchasedQty.Localized();

        /// <summary>
        /// Gets the QtyRemainingTitle.
        /// </summary>
        public string QtyRemainingTitle => LocalizationConstants.Keyword.QtyRemaining.Localized();

        /// <summary>
        /// Gets the QtyNotValidLabel.
        /// </summary>
        public string QtyNotValidLabel => LocalizationConstants.Keyword.OrderQuantityExceed.Localized();

        /// <summary>
        /// Gets the JobQuoteLineAction.
        /// </summary>
        public MvxCommand<object> JobQuoteLineAction
        {
            get
            {
                // The command passes its parameter to DisplayQuoteLineAction, which uses it as the
                // sender for the menu.
                this.jobQuoteLineAction = this.jobQuoteLineAction ?? new MvxCommand<object>(this.DisplayQuoteLineAction);
                return this.jobQuoteLineAction;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The DisplayQuoteLineAction.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        private void DisplayQuoteLineAction(object sender)
        {
            // Builds a single-entry menu whose action is ViewLineNotes. Its title is read from
            // ItemMenuLabel each time the menu is built, so a changed label shows on the next menu
            // opened.
            var toolMenu = new ToolMenu()
            {
                Items = new List<IToolMenuItem>()
                {
                    new ToolMenuItem()
                    {
                        Title = this.ItemMenuLabel,
                        IsSelected = false,
                        Action = this.ViewLineNotes,
                    },
                },
            };

            if (toolMenu != null)
            {
                // The sender from the command parameter is handed to the platform service together
                // with the menu.
                this.platformService.DisplayToolMenu(toolMenu, sender);
            }
        }

        /// <summary>
        /// The ViewLineNotes.
        /// </summary>
        private void ViewLineNotes()
        {
        }

        /// <summary>
        /// The Prepare.
        /// </summary>
        /// <param name="parameter">The parameter<see cref="JobQuoteLine"/>.</param>
        public override void Prepare(JobQuoteLine parameter)
        {
            // MvvmCross calls Prepare with the navigation parameter before the view model is
            // shown. Routing the value through the JobQuoteLine setter computes every derived text
            // in one step.
            this.JobQuoteLine = parameter;
        }

        /// <summary>
        /// The InitiateChangeInQuantity.
        /// </summary>
        /// <param name="newQuantityString">The newQuantityString<see cref="string"/>.</param>
        public void InitiateChangeInQuantity(string newQuantityString)
        {
            // Blank or non-integer input leaves JobOrderQty unchanged and raises a JobQuoteLine
            // change, so bound views refresh from the unchanged line.
            if (string.IsNullOrWhiteSpace(newQuantityString) || !int.TryParse(newQuantityString, out int newQuantity))
            {
                this.RaisePropertyChanged(() => this.JobQuoteLine);
                return;
            }

            // Entering the current quantity again returns without revalidating or raising the
            // update event.
            if (this.JobOrderQty == newQuantity)
            {
                return;
            }

            this.JobOrderQty = newQuantity;
            // Valid means greater than zero and no more than the open quantity. With QtyOrdered 10
            // and QtySold 4, a value of 6 is valid, while 0 or 7 is not.
            this.IsValidJobOrderQty = this.JobOrderQty > 0 && (this.JobOrderQty <= this.JobQuoteLine.QtyOrdered - this.JobQuoteLine.QtySold);

            // The event is raised for valid and invalid quantities alike, with the line as sender
            // and null event arguments. Subscribers need to read IsValidJobOrderQty themselves.
            this.JobQuoteLineUpdateHandler?.Invoke(this.JobQuoteLine, null);
        }
        #endregion
    }
}
