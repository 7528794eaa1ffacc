/*
 * Presents one product in a product list. It derives the displayed product number, price text and
 * unit-of-measure suffix from the product, its pricing and app configuration settings. Requests to
 * view warehouse availability go to a command supplied by the parent list. Setting Product,
 * Pricing or ProductPricingEnabled reruns the text updates, so both texts reflect the latest
 * values of all three. The constructor stores the configuration service before assigning Product,
 * because the Product setter reads it.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductListItemViewModel : MvxViewModel
    {
        protected readonly IAppConfigurationService appConfigurationService;

        private Product product;
        public Product Product
        {
            get
            {
                return product;
            }
            set
            {
                product = value;
                // The configuration flag decides how GetProductNumber builds the number, and
                // ProductNumber raises its own notification before Product's.
                ProductNumber = product.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);

                RaisePropertyChanged(() => Product);
                // Refreshed here because the unit of measure falls back on the product's own
                // description and display fields.
                UpdateUnitOfMeasure();
            }
        }

        private string productNumber;
        public string ProductNumber
        {
            get
            {
                return productNumber;
            }
            set
            {
                productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        private ProductPriceDto pricing;
        public ProductPriceDto Pricing
        {
            get
            {
                return pricing;
            }
            set
            {
                pricing = value;
                // Both texts depend on pricing, so they are recomputed before subscribers hear
                // about the new Pricing.
                UpdatePriceValueText();
                UpdateUnitOfMeasure();

                RaisePropertyChanged(() => Pricing);
            }
        }

        private bool isLoadingPrice;
        public bool IsLoadingPrice
        {
            get
            {
                return isLoadingPrice;
            }
            set
            {
                isLoadingPrice = value;

                RaisePropertyChanged(() => IsLoadingPrice);
                // Both derived flags read isLoadingPrice, so each needs its own notification when
                // loading starts or ends.
                RaisePropertyChanged(() => ProductPricingEnabled);
                RaisePropertyChanged(() => ShouldShowSignInForPricing);
            }
        }

        private bool isLoadingInventory;
        public bool IsLoadingInventory
        {
            get
            {
                return isLoadingInventory;
            }
            set
            {
                isLoadingInventory = value;
                RaisePropertyChanged(() => IsLoadingInventory);
            }
        }

        private string priceValueText;
        public string PriceValueText
        {
            get
            {
                return priceValueText;
            }
            private set
            {
                priceValueText = value;
                RaisePropertyChanged(() => PriceValueText);
            }
        }

        private string unitOfMeasureText;
        public string UnitOfMeasureText
        {
            get
            {
                return unitOfMeasureText;
            }
            private set
            {
                unitOfMeasureText = value;
                RaisePropertyChanged(() => UnitOfMeasureText);
            }
        }

        public string MyPartNumberTitleText => LocalizationConstants.Keyword.MyPartNumberSign.Localized() + ":";

        public string MFGNumberTitleText => LocalizationConstants.Keyword.MFGNumberSign.Localized() + ":";

        public string PackDescriptionTitleText => LocalizationConstants.Keyword.PackDescription.Localized() + ":";

        public string WarehouseInventoryButtonTitle => LocalizationConstants.Keyword.ViewAvailabilityWarehouse.Localized();

        public string SignInForPricingTitle => LocalizationConstants.Keyword.SignInForPricing.Localized();

        private bool showInventoryAvailability;
        public bool ShowInventoryAvailability
        {
            get
            {
                return showInventoryAvailability;
            }
            set
            {
                showInventoryAvailability = value;
                RaisePropertyChanged(() => ShowInventoryAvailability);
            }
        }

        private bool productPricingEnabled;
        public bool ProductPricingEnabled
        {
            get
            {
                // Example: with pricing enabled but still loading, this gives false and
                // ShouldShowSignInForPricing also gives false. Neither the price nor the sign-in
                // prompt is offered until loading ends.
                return productPricingEnabled && !isLoadingPrice;
            }
            set
            {
                productPricingEnabled = value;
                UpdatePriceValueText();
                UpdateUnitOfMeasure();
                RaisePropertyChanged(() => ProductPricingEnabled);
            }
        }

        private bool priceIsHidden;
        public bool PriceIsHidden
        {
            get
            {
                return priceIsHidden;
            }
            set
            {
                priceIsHidden = value;
                RaisePropertyChanged(() => PriceIsHidden);
            }
        }

        private bool shouldShowWarehouseInventoryButton;
        public bool ShouldShowWarehouseInventoryButton
        {
            get
            {
                return shouldShowWarehouseInventoryButton;
            }
            set
            {
                shouldShowWarehouseInventoryButton = value;
                RaisePropertyChanged(() => ShouldShowWarehouseInventoryButton);
            }
        }

        public bool ShouldShowSignInForPricing
        {
            get
            {
                return !productPricingEnabled && !isLoadingPrice;
            }
            // The assigned value is discarded. The value is computed from the two fields, so
            // setting this only raises the notification.
            set
            {
                RaisePropertyChanged(() => ShouldShowSignInForPricing);
            }
        }

        private MvxAsyncCommand<WarehouseInventoryViewParameters> parentPresentWarehouseInventoryCommand;
        public MvxAsyncCommand<WarehouseInventoryViewParameters> ParentPresentWarehouseInventoryCommand
        {
            get
            {
                return parentPresentWarehouseInventoryCommand;
            }
            set
            {
                parentPresentWarehouseInventoryCommand = value;
                RaisePropertyChanged(() => ParentPresentWarehouseInventoryCommand);
            }
        }

        private MvxCommand presentWarehouseInventoryCommand;
        public MvxCommand PresentWarehouseInventoryCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance.
                presentWarehouseInventoryCommand = presentWarehouseInventoryCommand ?? new MvxCommand(PresentWarehouseInventory);
                return presentWarehouseInventoryCommand;
            }
        }

        public ProductListItemViewModel(Product product, IAppConfigurationService appConfigurationService)
        {
            this.appConfigurationService = appConfigurationService;
            // Written to the field, not the property, so no text updates run yet. The Product and
            // Pricing assignments below then compute the texts with pricing disabled.
            productPricingEnabled = false;
            Product = product;
            Pricing = product?.Pricing;

            if (product?.IsStyleProductParent == true)
            {
                // PriceIsHidden's setter does not rerun the text updates. The hidden state first
                // shows in the texts on the next Product, Pricing or ProductPricingEnabled
                // assignment.
                PriceIsHidden = this.appConfigurationService.CustomHidePricingForVariantParentProducts;
            }
        }

        public void PresentWarehouseInventory()
        {
            // Product.Id and Product.UnitOfMeasure are read without a null check, so a product
            // must be assigned before this runs.
            var warehouseInventoryViewParameters = new WarehouseInventoryViewParameters
            {
                Id = Product.Id,
                ProductNumber = ProductNumber,
                UnitOfMeasure = Product.UnitOfMeasure
            };
            // Does nothing when the parent has not supplied a command.
            ParentPresentWarehouseInventoryCommand?.Execute(warehouseInventoryViewParameters);
        }

        private void UpdateUnitOfMeasure()
        {
            // Hidden prices and prices gated behind sign-in show no unit suffix at all.
            if (priceIsHidden || !productPricingEnabled)
            {
                UnitOfMeasureText = string.Empty;
                return;
            }

            var unitOfMeasure = string.Empty;
            if (Product != null)
            {
                // The description is used unless it is null or empty, in which case the display
                // value is used.
                unitOfMeasure = !string.IsNullOrEmpty(Product.UnitOfMeasureDescription)
                    ? Product.UnitOfMeasureDescription
                    : Product.UnitOfMeasureDisplay;
            }

            // Sale pricing keeps the product's unit. Otherwise GetUnitOfMeasure receives the
            // real-time-pricing flag and the product unit as its second argument.
            if (pricing != null && !pricing.IsOnSale)
            {
                unitOfMeasure = pricing.GetUnitOfMeasure(appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure, unitOfMeasure);
            }

            // Example: a unit of "Each" yields " / Each" to append after the price, while a
            // whitespace-only unit yields an empty string.
            UnitOfMeasureText = string.IsNullOrWhiteSpace(unitOfMeasure)
                ? string.Empty
                : " / " + unitOfMeasure;
        }

        private void UpdatePriceValueText()
        {
            // A quote requirement takes precedence over both hidden pricing and sign-in gating.
            if (Product != null && Product.QuoteRequired)
            {
                PriceValueText = LocalizationConstants.Keyword.RequiresQuote.Localized();
                return;
            }

            if (priceIsHidden)
            {
                PriceValueText = string.Empty;
                return;
            }

            // On sale, the unit net price display is used; otherwise the value comes from
            // GetPriceValue on the pricing object.
            var priceValueText = pricing != null && pricing.IsOnSale
                ? pricing.UnitNetPriceDisplay
                : pricing.GetPriceValue();

            // The price is computed either way but only shown when pricing is enabled; otherwise
            // the sign-in-for-price message replaces it.
            PriceValueText = productPricingEnabled
                ? priceValueText
                : SiteMessageConstants.ValuePricingSignInForPrice;
        }
    }
}
