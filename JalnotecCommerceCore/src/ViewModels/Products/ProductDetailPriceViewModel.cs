/*
 * Carries the bindable pricing and inventory state of a product detail screen: price and discount
 * text, the unit of measure shown beside the price, availability, loading flags, and the buttons
 * for quantity pricing and warehouse inventory. The Pricing setter is the only place that derives
 * display text. It reads ProductPricingEnabled, so that flag must be set before pricing arrives.
 * Commands and visibility flags are assigned from outside, and the other setters just store their
 * value and notify bound views.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailPriceViewModel : MvxViewModel {
        private readonly IAuthenticationService authenticationService;
        protected readonly IAppConfigurationService appConfigurationService;

        // Properties
        private bool productPricingEnabled;
        /// <summary>
        /// Unlike the other properties it raises no change notification. It only gates what the
        /// Pricing setter does, and changing it later does not recompute texts that were already
        /// derived.
        /// </summary>
        public bool ProductPricingEnabled {
            get { return productPricingEnabled; }
            set { productPricingEnabled = value; }
        }

        private string discountMessage;
        public string DiscountMessage {
            get { return discountMessage; }
            set {
                discountMessage = value;
                RaisePropertyChanged(() => DiscountMessage);
            }
        }

        private bool showInventoryAvailability;
        public bool ShowInventoryAvailability {
            get { return showInventoryAvailability; }
            set {
                showInventoryAvailability = value;
                RaisePropertyChanged(() => ShowInventoryAvailability);
            }
        }

        private AvailabilityDto availability;
        public AvailabilityDto Availability {
            get { return availability; }
            set {
                availability = value;
                RaisePropertyChanged(() => Availability);
            }
        }

        private bool isLoadingInventory;
        public bool IsLoadingInventory {
            get { return isLoadingInventory; }
            set {
                isLoadingInventory = value;
                RaisePropertyChanged(() => IsLoadingInventory);
            }
        }

        private ProductPriceDto pricing;
        public ProductPriceDto Pricing {
            get { return pricing; }
            set {
                // With pricing enabled, the value is stored and three texts are derived from it:
                // PriceValueText, DiscountMessage and SelectedUnitOfMeasureValueText.
                if(productPricingEnabled) {
                    pricing = value;
                    
                    // An item on sale shows its unit net price display directly; otherwise the
                    // GetPriceValue extension produces the price text.
                    PriceValueText = value != null && value.IsOnSale
                        ? value.UnitNetPriceDisplay
                        : value.GetPriceValue();
                    DiscountMessage = value.GetDiscountValue();
                    // The unit text depends on the CustomUseRealtimePricingForUnitOfMeasure
                    // configuration flag, which is passed through to the GetUnitOfMeasure
                    // extension.
                    SelectedUnitOfMeasureValueText = value.GetUnitOfMeasure(appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure);
                }
                else {
                    // With pricing disabled the incoming value is not stored. The price slot shows
                    // the sign-in-for-price message and the unit text is cleared, yet the Pricing
                    // notification below still fires.
                    PriceValueText = SiteMessageConstants.ValuePricingSignInForPrice;
                    SelectedUnitOfMeasureValueText = string.Empty;
                }

                RaisePropertyChanged(() => Pricing);
            }
        }

        private bool isLoadingPrice;
        public bool IsLoadingPrice {
            get { return isLoadingPrice; }
            set {
                isLoadingPrice = value;
                RaisePropertyChanged(() => IsLoadingPrice);
            }
        }

        private string priceValueText;
        public string PriceValueText {
            get { return priceValueText; }
            set {
                priceValueText = value;
                RaisePropertyChanged(() => PriceValueText);
            }
        }

        private string selectedUnitOfMeasureValueText;
        public string SelectedUnitOfMeasureValueText {
            get { return selectedUnitOfMeasureValueText; }
            set {
                selectedUnitOfMeasureValueText = value;
                RaisePropertyChanged(() => SelectedUnitOfMeasureValueText);
            }
        }

        private bool viewQuantityPricingButtonShown;
        public bool ViewQuantityPricingButtonShown {
            get { return viewQuantityPricingButtonShown; }
            set {
                viewQuantityPricingButtonShown = value;
                RaisePropertyChanged(() => ViewQuantityPricingButtonShown);
            }
        }

        private MvxCommand viewQuantityPricingCommand;
        public MvxCommand ViewQuantityPricingCommand {
            get { return viewQuantityPricingCommand; }
            set {
                viewQuantityPricingCommand = value;
                RaisePropertyChanged(() => ViewQuantityPricingCommand);
            }
        }

        private bool viewInventoryByWarehouseShown;
        public bool ViewInventoryByWarehouseShown {
            get { return viewInventoryByWarehouseShown; }
            set {
                viewInventoryByWarehouseShown = value;
                RaisePropertyChanged(() => ViewInventoryByWarehouseShown);
            }
        }

        private MvxAsyncCommand viewInventoryByWarehouseCommand;
        public MvxAsyncCommand ViewInventoryByWarehouseCommand {
            get { return viewInventoryByWarehouseCommand; }
            set {
                viewInventoryByWarehouseCommand = value;
                RaisePropertyChanged(() => ViewInventoryByWarehouseCommand);
            }
        }

        /// <summary>
        /// Read-only localized label, looked up again on each read and never announced through a
        /// change notification.
        /// </summary>
        public string WarehouseInventoryButtonTitle => LocalizationConstants.Keyword.ViewAvailabilityWarehouse.Localized();

        private bool customSurchargesLabelShown;
        public bool CustomSurchargesLabelShown {
            get { return customSurchargesLabelShown; }
            set {
                customSurchargesLabelShown = value;
                RaisePropertyChanged(() => CustomSurchargesLabelShown);
            }
        }

        private string customSurchargesLabel;
        public string CustomSurchargesLabel {
            get => customSurchargesLabel;
            set {
                customSurchargesLabel = value;
                RaisePropertyChanged(() => CustomSurchargesLabel);
            }
        }

        // Constructors
        public ProductDetailPriceViewModel(IAuthenticationService authenticationService, IAppConfigurationService appConfigurationService) {
            this.authenticationService = authenticationService;
            this.appConfigurationService = appConfigurationService;
        }
    }
}
