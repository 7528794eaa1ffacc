/*
 * Holds the display state of one scanned bin line in a quick scanner list: the product, its
 * number, quantity, pricing texts, availability and unit-of-measure choices, each raising a change
 * notification for data binding. Assigning VmiBin cascades into Product and then ProductNumber.
 * Assigning Pricing derives the price, extended price, discount and unit labels, reading
 * SelectedUnitOfMeasure and CanSeePrices, so those should be set first. User edits come in through
 * ChangeQuantity and the row's tool menu, and leave the item through the
 * UpdateQuantityOrderedHandler, NewCountHandler and RemoveHandler events, which the owner of the
 * list subscribes to.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
	using System;
    using System.Collections.Generic;
    using System.ComponentModel;
	using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Extensions;
	using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services.Constants;
	using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
	
	public class QuickScannerItemViewModel : ViewModelBase
	{
        /// <summary>
        /// A plain field, so changing it raises no notification; it takes effect only on the next
        /// Pricing assignment, which then either fills the price texts or shows the sign-in
        /// message.
        /// </summary>
        public bool CanSeePrices = true;

        /// <summary>
        /// Filled by ChangeQuantity when the quantity is set to zero, keeping the quantity it had
        /// just before (5 then "0" leaves PreviousQty at 5).
        /// </summary>
        public int PreviousQty { get; set; }

        private VmiBinModel vmiBin;
        public VmiBinModel VmiBin
        {
            get => vmiBin;
            // Setting the bin also sets Product from the bin, which raises Product and
            // ProductNumber notifications before VmiBin's own.
            set
            {
                vmiBin = value;
                Product = value?.Product;
                RaisePropertyChanged(() => VmiBin);
            }
        }

        private Product product;
        public Product Product
        {
            get => product;
            set
            {
                product = value;
                // The product number is derived through an extension that takes the configuration
                // flag, so the shown number can be the product code rather than the number,
                // depending on configuration.
                ProductNumber = product.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);
                RaisePropertyChanged(() => Product);
			}
        }

        private string productNumber = string.Empty;
        public string ProductNumber 
        {
            get => productNumber;
            set
            {
                productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        private int quantityOrdered = 1;
        /// <summary>
        /// The setter raises no notification for this property itself; it refreshes
        /// QuantityOrderedDisplay, which is the value the view binds to and which raises the
        /// change.
        /// </summary>
        public int QuantityOrdered 
        {
            get => quantityOrdered;
            set
            {
                quantityOrdered = value;
                QuantityOrderedDisplay = quantityOrdered.ToString();
            }
        }

        private string quantityOrderedDisplay = "1";
        public string QuantityOrderedDisplay
        {
            get => quantityOrderedDisplay;
            set
            {
                quantityOrderedDisplay = value;
                RaisePropertyChanged(() => QuantityOrderedDisplay);
			}
        }

        private ProductPriceDto pricing;
        public ProductPriceDto Pricing 
        {
            get => pricing;
            // The unit label comes from the current SelectedUnitOfMeasure, preferring its
            // Description and falling back to UnitOfMeasureDisplay, so the selection must be set
            // before pricing for the label to match.
            set
            {
                pricing = value;
                if (CanSeePrices)
                {
                    pricing = value;
                    var sUom = string.IsNullOrEmpty(SelectedUnitOfMeasure?.Description) ? SelectedUnitOfMeasure?.UnitOfMeasureDisplay : SelectedUnitOfMeasure?.Description;

                    // Sale prices show the net unit and extended net displays together with the
                    // selected unit label.
                    if (value != null && value.IsOnSale)
                    {
                        PriceValueText = value.UnitNetPriceDisplay;
                        ExtendedPriceValueText = value.ExtendedUnitNetPriceDisplay;
                        SelectedUnitOfMeasureValueText = sUom;
                    }
                    else
                    {
                        // For a product that needs a quote, both price texts show the localized
                        // "requires quote" keyword instead of a number.
                        PriceValueText = Product != null && Product.QuoteRequired ? LocalizationConstants.Keyword.RequiresQuote.Localized() : value.GetPriceValue();
                        ExtendedPriceValueText = Product != null && Product.QuoteRequired ? LocalizationConstants.Keyword.RequiresQuote.Localized() : value.GetSubtotalValue();
                        // The unit label goes through GetUnitOfMeasure with the realtime-pricing
                        // flag and the selected unit's label.
                        SelectedUnitOfMeasureValueText = value.GetUnitOfMeasure(appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure, sUom);
                    }

                    DiscountValueText = value.GetDiscountValue();
                }
                else
                {
                    // With prices hidden only the price text changes; extended price, discount and
                    // unit texts keep whatever they held before.
                    PriceValueText = SiteMessageConstants.ValuePricingSignInForPrice;
                }

                RaisePropertyChanged(() => Pricing);
            }
        }


        private AvailabilityDto availability;
        public AvailabilityDto Availability
        {
            get => availability;
            set
            {
                availability = value;
                RaisePropertyChanged(() => Availability);
            }
        }

        private string priceValueText = "0";
        public string PriceValueText
        {
            get => priceValueText;
            set
            {
                priceValueText = value;
                RaisePropertyChanged(() => PriceValueText);
            }
        }

        private string extendedPriceValueText = "0";
        public string ExtendedPriceValueText
        {
            get => extendedPriceValueText;
            set
            {
                extendedPriceValueText = value;
                RaisePropertyChanged(() => ExtendedPriceValueText);
			}
        }

        private bool isLoadingPrice;
        public bool IsLoadingPrice
        {
            get => isLoadingPrice;
            set
            {
                isLoadingPrice = value;
                RaisePropertyChanged(() => IsLoadingPrice);
            }
        }

        private bool isLoadingInventory;
        public bool IsLoadingInventory
        {
            get => isLoadingInventory;
            set
            {
                isLoadingInventory = value;
                RaisePropertyChanged(() => IsLoadingInventory);
            }
        }

        private bool shouldFocusOnQuantity;
        public bool ShouldFocusOnQuantity
        {
            get => shouldFocusOnQuantity;
            set
            {
                shouldFocusOnQuantity = value;
                RaisePropertyChanged(() => ShouldFocusOnQuantity);
			}
        }

        private string discountValueText;
        public string DiscountValueText
        {
            get => discountValueText;
            set
            {
                discountValueText = value;
                RaisePropertyChanged(() => DiscountValueText);
            }
        }

        private MvxCommand<object> productItemAction;
        public MvxCommand<object> ProductItemAction
        {
            get
            {
                // Created on first access and reused afterwards, so every binding shares the one
                // command instance.
                productItemAction = productItemAction ?? new MvxCommand<object>(DisplayProductCellAction);
                return productItemAction;
            }
        }

        private MvxObservableCollection<ProductUnitOfMeasure> productUnitOfMeasures;
        public MvxObservableCollection<ProductUnitOfMeasure> ProductUnitOfMeasures 
        {
            get => productUnitOfMeasures;
            set
            {
                productUnitOfMeasures = value;
                // The picker is treated as needed only when there are two or more units; one unit
                // leaves HasMultipleUnitOfMeasure false.
                HasMultipleUnitOfMeasure = value.Count > 1;
                RaisePropertyChanged(() => ProductUnitOfMeasures);
            }
        }

        /// <summary>
        /// Rebuilt on every read with one entry per unit, in the same order as
        /// ProductUnitOfMeasures, so a picker index maps straight back to a unit.
        /// </summary>
        public List<string> UnitOfMeasuresDisplayList
        {
            get
            {
                var uomToDisplayList = new List<string>();
                foreach(var uom in ProductUnitOfMeasures)
                {
                    var uomDisplay = string.Empty;

                    // Description wins over UnitOfMeasureDisplay; when more than one base unit is
                    // packed in, the count is appended, e.g. Description "Case" with 12 gives
                    // "Case /12".
                    if(!string.IsNullOrWhiteSpace(uom.Description))
                    {
                        uomDisplay = uom.QtyPerBaseUnitOfMeasure > 1 
                            ? string.Format("{0} /{1}", uom.Description, uom.QtyPerBaseUnitOfMeasure)
                            : uom.Description;
                    }
                    else if (!string.IsNullOrWhiteSpace(uom?.UnitOfMeasureDisplay))
                    {
                        uomDisplay = uom.QtyPerBaseUnitOfMeasure > 1
                            ? string.Format("{0} /{1}", uom.UnitOfMeasureDisplay, uom.QtyPerBaseUnitOfMeasure)
                            : uom.UnitOfMeasureDisplay;
                    }

                    // A unit with neither text still adds an empty string, keeping the positions
                    // aligned with the source collection.
                    uomToDisplayList.Add(uomDisplay);
                }

                return uomToDisplayList;
            }
        }
        
        private string unitOfMeasurePickerTitle;
        public string UnitOfMeasurePickerTitle
        {
            get => unitOfMeasurePickerTitle;
            set
            {
                unitOfMeasurePickerTitle = value;
                RaisePropertyChanged(() => UnitOfMeasurePickerTitle);
            }
        }

        private ProductUnitOfMeasure selectedUnitOfMeasure;
        public ProductUnitOfMeasure SelectedUnitOfMeasure 
        {
            get => selectedUnitOfMeasure;
            // Title gets the bare name and the value text gets the same "name /qty" format as the
            // display list; a null unit or one with no text clears both. A later Pricing
            // assignment overwrites the value text again.
            set
            {
                selectedUnitOfMeasure = value;
                if (!string.IsNullOrWhiteSpace(value?.Description))
                {
                    SelectedUnitOfMeasureTitle = value.Description;
                    SelectedUnitOfMeasureValueText = value.QtyPerBaseUnitOfMeasure > 1
                        ? string.Format("{0} /{1}", value.Description, value.QtyPerBaseUnitOfMeasure)
                        : value.Description;
                }
                else if (!string.IsNullOrWhiteSpace(value?.UnitOfMeasureDisplay))
                {
                    SelectedUnitOfMeasureTitle = value.UnitOfMeasureDisplay;
                    SelectedUnitOfMeasureValueText = value.QtyPerBaseUnitOfMeasure > 1
                        ? string.Format("{0} /{1}", value.UnitOfMeasureDisplay, value.QtyPerBaseUnitOfMeasure)
                        : value.UnitOfMeasureDisplay;
                }
                else
                {
                    SelectedUnitOfMeasureTitle = string.Empty;
                    SelectedUnitOfMeasureValueText = string.Empty;
                }

                RaisePropertyChanged(() => SelectedUnitOfMeasure);
			}
        }

        private string selectedUnitOfMeasureTitle = string.Empty;
        public string SelectedUnitOfMeasureTitle
        {
            get => selectedUnitOfMeasureTitle;
            set
            {
                selectedUnitOfMeasureTitle = value;
                RaisePropertyChanged(() => SelectedUnitOfMeasureTitle);
            }
        }

        private string selectedUnitOfMeasureValueText = string.Empty;
        public string SelectedUnitOfMeasureValueText
        {
            get => selectedUnitOfMeasureValueText;
            set
            {
                selectedUnitOfMeasureValueText = value;
                RaisePropertyChanged(() => SelectedUnitOfMeasureValueText);
            }
        }

        private bool hasMultipleUnitOfMeasure;
        public bool HasMultipleUnitOfMeasure
        {
            get => hasMultipleUnitOfMeasure;
            set
            {
                hasMultipleUnitOfMeasure = value;
                RaisePropertyChanged(() => HasMultipleUnitOfMeasure);
            }
        }

        /// <summary>
        /// Raised by ChangeQuantity only after a valid, different quantity has been stored, with
        /// null event arguments.
        /// </summary>
        public event EventHandler UpdateQuantityOrderedHandler;

        /// <summary>
        /// Raised with null arguments when "New Count" is picked from the row's tool menu.
        /// </summary>
        public event EventHandler NewCountHandler;

        /// <summary>
        /// Raised with null arguments when "Remove" is picked from the row's tool menu.
        /// </summary>
        public event EventHandler RemoveHandler;

        private bool showInventoryAvailability = true;
        public bool ShowInventoryAvailability
        {
            get => showInventoryAvailability;
            set
            {
                showInventoryAvailability = value;
                RaisePropertyChanged(() => ShowInventoryAvailability);
			}
        }

        #region Locolized strings
        private string partTitle;
		public string PartTitle {
			get => partTitle;
			set {
				partTitle = value;
				RaisePropertyChanged(() => PartTitle);
			}
		}

		private string myPartTitle;
		public string MyPartTitle {
			get => myPartTitle;
			set {
				myPartTitle = value;
				RaisePropertyChanged(() => MyPartTitle);
			}
		}

		private string mfgTitle;
		public string MfgTitle {
			get => mfgTitle;
			set {
				mfgTitle = value;
				RaisePropertyChanged(() => MfgTitle);
			}
		}

		private string countTitle;
		public string CountTitle {
			get => countTitle;
			set {
				countTitle = value;
				RaisePropertyChanged(() => CountTitle);
			}
		}

		private string binNumberTitle;
		public string BinNumberTitle {
			get => binNumberTitle;
			set {
				binNumberTitle = value;
				RaisePropertyChanged(() => BinNumberTitle);
			}
		}
		#endregion

		#region Commands
        public event PropertyChangedEventHandler QuantityTextChanged;
		#endregion

		public QuickScannerItemViewModel(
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
            // Called from the constructor so all label properties hold localized text before any
            // view binds to them.
            ReloadLocalization();
		}
		
		protected override void ReloadLocalization()
		{
			// The base labels are reloaded first; each title here is its localized keyword
			// followed by " :".
			base.ReloadLocalization();

            UnitOfMeasurePickerTitle = LocalizationConstants.Keyword.UnitOfMeasure.Localized() + " :";

            PartTitle = LocalizationConstants.Keyword.PartNumberSign.Localized() + " :";
			MyPartTitle = LocalizationConstants.Keyword.MyPartNumberSign.Localized() + " :";
			MfgTitle = LocalizationConstants.Keyword.ManufactureSign.Localized() + " :";
            BinNumberTitle = LocalizationConstants.Keyword.BinSign.Localized() + " :";
            CountTitle = LocalizationConstants.Keyword.Count.Localized() + " :";
		}

        /// <summary>
        /// Called once the view has moved focus to the quantity field; it writes the backing field
        /// directly, so no notification is raised for ShouldFocusOnQuantity.
        /// </summary>
        public void QuantityWasFocused()
        {
            shouldFocusOnQuantity = false;
        }

        /// <summary>
        /// Builds a two-entry menu, "New Count" and "Remove", and hands it to the platform service
        /// with the sender as the element it is shown for.
        /// </summary>
        private void DisplayProductCellAction(object sender)
        {
            var menu = new ToolMenu
            {
                Items = new List<IToolMenuItem> {
                    new ToolMenuItem { Title = LocalizationConstants.Keyword.NewCount.Localized(), IsSelected = false, Action = NewCountAction },
					new ToolMenuItem { Title = LocalizationConstants.Keyword.Remove.Localized(), IsSelected = false, Action = RemoveAction }
                }
            };

            if(menu != null)
                platformService.DisplayToolMenu(menu, sender);
        }

		/// <summary>
		/// Only raises NewCountHandler; the subscriber decides what a new count does.
		/// </summary>
		protected void NewCountAction()
		{
            NewCountHandler?.Invoke(this, null);
		}
        
        /// <summary>
        /// Only raises RemoveHandler; the subscriber removes the row.
        /// </summary>
        private void RemoveAction()
        {
            RemoveHandler?.Invoke(this, null);
        }

		public void ChangeQuantity(string newQuantityString)
		{
			// Empty or unparsable text assigns the current quantity back to itself, which
			// re-raises QuantityOrderedDisplay so the field reverts, e.g. "abc" with 3 stored
			// shows "3" again.
			if (string.IsNullOrWhiteSpace(newQuantityString) || !decimal.TryParse(newQuantityString, out decimal newQuantity))
			{
				QuantityOrdered = quantityOrdered;
				return;
			}
			else if(QuantityOrdered == newQuantity)
			{
				return;
			}

            // The cast truncates toward zero: "2.7" becomes 2 and "-1.5" becomes -1.
            var intQty = (int)newQuantity;

            // The quantity before it drops to zero is kept in PreviousQty for the subscriber to
            // restore.
            if (intQty == 0)
                PreviousQty = QuantityOrdered;

            QuantityOrdered = intQty;

            // Raised after the quantity is stored, so handlers read the new QuantityOrdered.
            UpdateQuantityOrderedHandler?.Invoke(this, null);
		}
    }
}
