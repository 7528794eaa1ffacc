/*
 * Presents one shopping-cart line for data binding. Prepare hands in a CartLine, and its setter
 * works out the product number, price and subtotal text, unit of measure, discount,
 * purchasability, local-warehouse shortfall and promotion message. Quantity edits arrive as
 * strings through InitiateChangeInQuantity. A committed change is written into the same CartLine
 * and reported through CartLineUpdateHandler, and a change to zero first waits for a confirmation
 * alert. The insufficient-inventory text is rebuilt from the current line each time its format
 * string is assigned. A quote-line menu opens line notes by copying the line into a QuoteLine
 * through JSON and navigating to the notes view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using static Jalnotec.Commerce.Core.Services.LocalizationExtensions;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
    using static LocalizationConstants;

    /// <summary>
    /// Every settable property raises a change notification through the base, so views bound to any
    /// derived text refresh as soon as the setter runs.
    /// </summary>
    public class CartLineViewModel : ViewModelBase<CartLine>
    {
        #region Fields

        /// <summary>
        /// Holds the line passed to Prepare. All derived messages read it, and quantity changes
        /// edit this same object in place rather than a copy.
        /// </summary>
        private CartLine cartLine;
        private string productNumber;
        private string priceValueText;
        private string extendedPriceValueText;
        private string selectedUnitOfMeasureValueText;
        /// <summary>
        /// Feeds string.Format in UpdateInsufficientInventoryMessage with two arguments: {0} is
        /// quantity on hand and {1} is the ordered quantity in base units.
        /// </summary>
        private string insufficientInventoryMessageFormat;
        private bool hasInsufficientInventory;
        private string insufficientInventoryMessage;
        private string discountValueText;
        private string deleteActionTitle;
        private string canNotBePurchasedMessaged;
        private string notEnoughInventoryInLocalWarehouseMessage;
        private string promoItemMessage;
        private string itemPromoContent;
        /// <summary>
        /// Apart from quoteLineAction, these command fields are only filled from outside through
        /// their property setters, and this class never creates them.
        /// </summary>
        private MvxAsyncCommand<WarehouseInventoryViewParameters> presentWarehouseInventoryCommand;
        private bool shouldShowWarehouseInventoryButton;
        private MvxAsyncCommand<CartLineViewModel> addToListCommand;
        private MvxAsyncCommand<CartLineViewModel> addToCartCommand;
        private MvxCommand<object> quoteLineAction;
        #endregion

        #region  Initialization

        /// <summary>
        /// No state of its own is set up here, so every field stays at its default until Prepare
        /// assigns CartLine.
        /// </summary>
        public CartLineViewModel(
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
            ISettingsService settingsService
        )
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
                  settingsService
            )
        {
        }

        #endregion

        #region Properties

        public CartLine CartLine
        {
            get => cartLine;

            set
            {
                cartLine = value;
                // Derived before the null check below and chosen by the configured product-code
                // flag. The remaining derived text is set only when the value is not null.
                ProductNumber =
                    cartLine.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);
                RaisePropertyChanged(() => CartLine);
                if (cartLine != null)
                {
                    // Prefers the description and falls back to the display value when the
                    // description is null, empty or whitespace.
                    var unitOfMeasure = !string.IsNullOrWhiteSpace(cartLine.UnitOfMeasureDescription)
                        ? cartLine.UnitOfMeasureDescription
                        : cartLine.UnitOfMeasureDisplay;
                    // && binds tighter than ||, so this reads as promotion, or discounted, or
                    // (pricing present and on sale). For example, a line that is neither promotion
                    // nor discounted and has null Pricing takes the else branch.
                    if (cartLine.IsPromotionItem || cartLine.IsDiscounted || cartLine.Pricing != null && cartLine.Pricing.IsOnSale)
                    {
                        // Marked-down lines show the net price displays directly. The
                        // null-conditional access leaves the text null when Pricing is null.
                        PriceValueText = cartLine.Pricing?.UnitNetPriceDisplay;
                        ExtendedPriceValueText = cartLine.Pricing?.ExtendedUnitNetPriceDisplay;
                        SelectedUnitOfMeasureValueText = unitOfMeasure;
                    }
                    else
                    {
                        // A quote-required line shows the localized requires-quote text in both
                        // the unit and extended price fields instead of an amount.
                        PriceValueText = cartLine.QuoteRequired
                            ? Localized(Keyword.RequiresQuote)
                            : cartLine.Pricing.GetPriceValue();
                        ExtendedPriceValueText = cartLine.QuoteRequired
                            ? Localized(Keyword.RequiresQuote)
                            : cartLine.Pricing.GetSubtotalValue();
                        // The unit-of-measure text comes from the pricing extension, given the
                        // realtime-pricing flag and the description-or-display label as a
                        // fallback.
                        SelectedUnitOfMeasureValueText = cartLine.Pricing.GetUnitOfMeasure(
                            appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure,
                            unitOfMeasure
                        );
                    }

                    DiscountValueText = cartLine.Pricing.GetDiscountValue();
                    // Empty for a line that is active and unrestricted. Any other line gets the
                    // product-can-not-be-purchased keyword.
                    CanNotBePurchasedMessaged = cartLine.IsActive && !cartLine.IsRestricted
                        ? string.Empty
                        : Keyword.ProductCanNotBePurchased;
                    // The on-hand count is the raw property string; for example, a property value
                    // of "5" fills {0} with 5. When there is no shortfall the message is empty.
                    NotEnoughInventoryInLocalWarehouseMessage = IsNotEnoughInventoryInLocalWarehouse()
                        ? string.Format(
                            Localized(Keyword.NotEnoughInventoryInLocalWarehouse),
                            GetLocalWarehouseQuantityOnHand()
                        )
                        : string.Empty;

                    // The site promotion message is requested only for promotion lines and lands
                    // in PromoItemMessage once the lookup completes.
                    if (cartLine.IsPromotionItem)
                    {
                        GetPromotionalItemMessageAsync();
                    }
                }
            }
        }

        public string ProductNumber
        {
            get => productNumber;
            set
            {
                productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        public string PriceValueText
        {
            get => priceValueText;
            set
            {
                priceValueText = value;
                RaisePropertyChanged(() => PriceValueText);
            }
        }

        public string ExtendedPriceValueText
        {
            get => extendedPriceValueText;
            set
            {
                extendedPriceValueText = value;
                RaisePropertyChanged(() => ExtendedPriceValueText);
            }
        }

        public string SelectedUnitOfMeasureValueText
        {
            get => selectedUnitOfMeasureValueText;
            set
            {
                selectedUnitOfMeasureValueText = value;
                RaisePropertyChanged(() => SelectedUnitOfMeasureValueText);
            }
        }

        /// <summary>
        /// Assigning a format rebuilds the message from the current line, so it must be set after
        /// Prepare. Set earlier, cartLine is null and the flag is reset to false.
        /// </summary>
        public string InsufficientInventoryMessageFormat
        {
            get => insufficientInventoryMessageFormat;
            set
            {
                insufficientInventoryMessageFormat = value;
                UpdateInsufficientInventoryMessage();
            }
        }

        public bool HasInsufficientInventory
        {
            get => hasInsufficientInventory;
            set
            {
                hasInsufficientInventory = value;
                RaisePropertyChanged(() => HasInsufficientInventory);
            }
        }

        public string InsufficientInventoryMessage
        {
            get => insufficientInventoryMessage;
            set
            {
                insufficientInventoryMessage = value;
                RaisePropertyChanged(() => InsufficientInventoryMessage);
            }
        }

        public string DiscountValueText
        {
            get => discountValueText;

            set
            {
                discountValueText = value;
                RaisePropertyChanged(() => DiscountValueText);
            }
        }

        public string DeleteActionTitle
        {
            get => deleteActionTitle;
            set
            {
                deleteActionTitle = value;
                RaisePropertyChanged(() => DeleteActionTitle);
            }
        }

        public string CanNotBePurchasedMessaged
        {
            get => canNotBePurchasedMessaged;
            set
            {
                canNotBePurchasedMessaged = value;
                RaisePropertyChanged(() => CanNotBePurchasedMessaged);
            }
        }

        public string NotEnoughInventoryInLocalWarehouseMessage
        {
            get => notEnoughInventoryInLocalWarehouseMessage;
            set
            {
                notEnoughInventoryInLocalWarehouseMessage = value;
                RaisePropertyChanged(() => NotEnoughInventoryInLocalWarehouseMessage);
            }
        }

        public string PromoItemMessage
        {
            get => promoItemMessage;
            set
            {
                promoItemMessage = value;
                RaisePropertyChanged(() => PromoItemMessage);
            }
        }

        public string ItemPromoContent
        {
            get => itemPromoContent;
            set
            {
                itemPromoContent = value;
                RaisePropertyChanged(() => ItemPromoContent);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the CartLine as sender and null event args each time a new quantity is
        /// committed, including zero after the alert is confirmed.
        /// </summary>
        public event EventHandler CartLineUpdateHandler;

        #endregion

        #region Commands
        public MvxAsyncCommand<WarehouseInventoryViewParameters> PresentWarehouseInventoryCommand
        {
            get => presentWarehouseInventoryCommand;
            set
            {
                presentWarehouseInventoryCommand = value;
                RaisePropertyChanged(() => PresentWarehouseInventoryCommand);
            }
        }
        #endregion

        #region Life Cycle

        /// <summary>
        /// Assigning CartLine runs the whole derivation in its setter before the delete title is
        /// localized.
        /// </summary>
        public override void Prepare(CartLine parameter)
        {
            CartLine = parameter;
            DeleteActionTitle = Localized(Keyword.Delete);
        }

        /// <summary>
        /// Looks up the cart promotion-item site message by name and supplies a default value.
        /// </summary>
        private async Task GetPromotionalItemMessageAsync()
        {
            PromoItemMessage = await websiteService.GetSiteMessage(
                SiteMessageConstants.NameCartProductPromotionItem,
                SiteMessageConstants.DefaultValueCartPromotionItem
            );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Blank or unparsable input such as "abc" only re-raises CartLine, so bound views reload
        /// the stored quantity. For example, "0" goes to the alert and "3" on a line holding 2
        /// commits 3.
        /// </summary>
        public void InitiateChangeInQuantity(string newQuantityString)
        {
            if (string.IsNullOrWhiteSpace(newQuantityString) ||
                !decimal.TryParse(newQuantityString, out var newQuantity))
            {
                RaisePropertyChanged(() => CartLine);
                return;
            }

            if (newQuantity == decimal.Zero)
            {
                DisplayChangeQuantityToZeroAlert();
                return;
            }

            // The comparison is numeric, so "2.0" against a stored 2 counts as unchanged and
            // raises no event.
            if (newQuantity == cartLine.QtyOrdered)
            {
                return;
            }

            // The line is changed before the event, so the handler reads the new quantity from the
            // sender.
            cartLine.QtyOrdered = newQuantity;

            CartLineUpdateHandler?.Invoke(cartLine, null);
        }

        /// <summary>
        /// OK commits zero and notifies subscribers, and Cancel re-raises CartLine so the entry
        /// field returns to the stored quantity. Any other alert result changes nothing.
        /// </summary>
        private async Task DisplayChangeQuantityToZeroAlert()
        {
            var action = await
                platformService.DisplayAlertAsync(
                    Localized(Keyword.RemoveItem),
                    Localized(Keyword.RemoveItemInfoMessage),
                    Localized(Keyword.OK),
                    Localized(Keyword.Cancel)
                );

            if (action == AlertAction.Ok)
            {
                cartLine.QtyOrdered = decimal.Zero;
                CartLineUpdateHandler?.Invoke(cartLine, null);
                return;
            }

            if (action == AlertAction.Cancel)
            {
                RaisePropertyChanged(() => CartLine);

            }
        }

        public MvxAsyncCommand<CartLineViewModel> AddToListCommand
        {
            get => addToListCommand;
            set
            {
                addToListCommand = value;
                RaisePropertyChanged(() => AddToListCommand);
            }
        }

        public MvxAsyncCommand<CartLineViewModel> AddToCartCommand
        {
            get => addToCartCommand;
            set
            {
                addToCartCommand = value;
                RaisePropertyChanged(() => AddToCartCommand);
            }
        }

        public bool ShouldShowWarehouseInventoryButton
        {
            get => shouldShowWarehouseInventoryButton;
            set
            {
                shouldShowWarehouseInventoryButton = value;
                RaisePropertyChanged(() => ShouldShowWarehouseInventoryButton);
            }
        }

        /// <summary>
        /// The localized sign is followed by a space and a colon.
        /// </summary>
        public string MyPartNumberTitle => $"{Localized(Keyword.MyPartNumberSign)} :";

        public string MFGNumberTitle => $"{Localized(Keyword.MFGNumberSign)} :";

        public string QTYTitle => Localized(Keyword.QTYTitle);

        public string SubtotalTitle => Localized(Keyword.Subtotal);

        public string LineNodesTitle => Localized(Keyword.LineNotes);

        public string InventoryTitle => Localized(Keyword.Inventory);

        public string WarehouseInventoryButtonTitle => Localized(Keyword.ViewAvailabilityWarehouse);

        /// <summary>
        /// Returns true only when back-order warnings are configured and the line property parses
        /// as a boolean true; bool.TryParse accepts "true" in any letter case. A missing property,
        /// an empty value or text such as "yes" gives false.
        /// </summary>
        private bool IsNotEnoughInventoryInLocalWarehouse()
        {
            if (!appConfigurationService.CustomBackOrderWarning)
            {
                return false;
            }

            string backOrderLabelValue = null;
            cartLine?.Properties?.TryGetValue("isNotEnoughInventoryInLocalWarehouse",
                out backOrderLabelValue);

            if (string.IsNullOrEmpty(backOrderLabelValue))
            {
                return false;
            }

            if (bool.TryParse(backOrderLabelValue,
                out var result))
            {
                return result;
            }

            return false;
        }

        /// <summary>
        /// Returns the property text unchanged and falls back to "0" when it is missing or empty.
        /// The value is not checked to be numeric.
        /// </summary>
        private string GetLocalWarehouseQuantityOnHand()
        {
            string stockCountValue = null;
            cartLine?.Properties?.TryGetValue("localWarehouseQuantityOnHand",
                out stockCountValue);

            if (!string.IsNullOrEmpty(stockCountValue))
            {
                return stockCountValue;
            }

            return "0";
        }

        /// <summary>
        /// Cleared first so text from an earlier line or format never survives a rebuild that
        /// produces no message.
        /// </summary>
        private void UpdateInsufficientInventoryMessage()
        {
            InsufficientInventoryMessage = null;
            if (string.IsNullOrEmpty(insufficientInventoryMessageFormat) || cartLine == null)
            {
                HasInsufficientInventory = false;
                return;
            }

            // The flag starts from the line's own value. A message is built only when the line is
            // active and unrestricted, short of stock, and either not shown as available or
            // back-orderable.
            HasInsufficientInventory = cartLine.HasInsufficientInventory;

            if (!cartLine.IsRestricted && cartLine.IsActive)
            {
                if (cartLine.HasInsufficientInventory)
                {
                    // For example, a line that is short of stock but marked Available and not
                    // back-orderable builds no message, yet keeps the flag taken from the line.
                    if (cartLine.Availability.MessageType != AvailabilityMessageType.Available || cartLine.CanBackOrder)
                    {
                        HasInsufficientInventory = true;
                        try
                        {
                            // Both quantities are truncated to int, and the ordered amount is
                            // converted to base units. For example, QtyOrdered 2.5 with
                            // QtyPerBaseUnitOfMeasure 12 gives 30, and QtyOnHand 7.9 gives 7, so
                            // "Only {0} of {1}" becomes "Only 7 of 30".
                            InsufficientInventoryMessage = string.Format(
                                insufficientInventoryMessageFormat,
                                (int) cartLine.QtyOnHand,
                                (int) (cartLine.QtyOrdered * cartLine.QtyPerBaseUnitOfMeasure)
                            );
                        }
                        catch (FormatException)
                        {
                            InsufficientInventoryMessage = null;
                        }
                        catch (ArgumentNullException)
                        {
                            InsufficientInventoryMessage = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carried into the line-notes navigation parameter as the quote the notes belong to.
        /// </summary>
        public string QuoteId { get; set; }

        /// <summary>
        /// Created on first access and reused afterwards, so every binding shares one command
        /// instance.
        /// </summary>
        public MvxCommand<object> QuoteLineAction
        {
            get
            {
                quoteLineAction = quoteLineAction ?? new MvxCommand<object>(sender => DisplayQuoteLineAction(sender));
                return quoteLineAction;
            }
        }

        /// <summary>
        /// Builds a one-entry tool menu for line notes and asks the platform to show it anchored to
        /// the sender.
        /// </summary>
        private void DisplayQuoteLineAction(object sender)
        {
            var toolMenu = new Helpers.ToolMenu
            {
                Items = new List<Helpers.IToolMenuItem>
                {
                    new Helpers.ToolMenuItem
                    {
                        Title = Localized(Keyword.LineNotes),
                        IsSelected = false,
                        Action = ViewLineNotes,
                    }
                }
            };
            if (toolMenu != null)
            {
                platformService.DisplayToolMenu(toolMenu, sender);
            }

        }

        /// <summary>
        /// A JSON round trip copies the properties whose names match into a new QuoteLine, then
        /// Status is set from the cart line. The notes view opens in editable mode.
        /// </summary>
        private void ViewLineNotes()
        {
            var json = JsonConvert.SerializeObject(cartLine);
            var quoteLine = JsonConvert.DeserializeObject<QuoteLine>(json);
            quoteLine.Status = cartLine.Status;
            var quoteLineNotesParameter = new QuoteLineNotesParameter()
            {
                QuoteId = QuoteId,
                IsCanEdit = true,
                QuoteLine = quoteLine
            };
            navigationService.Navigate<QuoteLineNotesViewModel, QuoteLineNotesParameter>(quoteLineNotesParameter);
        }

        #endregion

        #region Override

        /// <summary>
        /// Needs cartLine to be set already. It refreshes the delete title and purchasability text
        /// and requests the promotion message again, whether or not the line is a promotion item.
        /// </summary>
        protected override void ReloadLocalization()
        {
            DeleteActionTitle = Localized(Keyword.Delete);
            CanNotBePurchasedMessaged = cartLine.IsActive && !cartLine.IsRestricted
                ? string.Empty
                : Keyword.ProductCanNotBePurchased;
            GetPromotionalItemMessageAsync();
        }

        #endregion
    }
}
