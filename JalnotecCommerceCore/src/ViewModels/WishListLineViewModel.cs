/*
 * Presents one wish-list line. Setting WishListLine rewrites the image URL and derives the product
 * number. Setting Pricing derives the price, subtotal, discount and unit-of-measure texts and
 * writes the pricing back to the line. Setting Availability derives the availability text. The
 * constructor assigns them in that order because the pricing setter reads the line. Quantity edits
 * arrive as strings through ChangeQuantityCommand: a valid change updates QtyOrdered and raises
 * WishListLineUpdateHandler, while zero asks for confirmation first. Permission to edit or delete
 * follows the parent list's sharing flags.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    public class WishListLineViewModel : ViewModelBase
    {
        /// <summary>
        /// The parent list, read only for the permission checks.
        /// </summary>
        private readonly WishList wishList;
        private WishListLine wishListLine;
        private string productNumber;
        private ProductPriceDto pricing;

        private string priceValueText;
        private string subtotalValueText;
        private string discountValueText;

        private AvailabilityDto availability;
        private string availabilityValueText;

        private bool isLoadingPrice;
        private bool isLoadingInventory;

        private string unitOfMeasureText;

        private MvxCommand<string> changeQuantityCommand;
        /// <summary>
        /// Invoked with the line as sender and null event args whenever this view model changes
        /// QtyOrdered.
        /// </summary>
        public EventHandler WishListLineUpdateHandler;

        public WishListLine WishListLine
        {
            get => wishListLine;
            set
            {
                wishListLine = value;
                // Rewrites SmallImagePath on the line object itself, so the caller's instance is
                // changed as well.
                wishListLine.SmallImagePath = wishListLine.SmallImagePath.MakeImageUrl(true);
                // Which field becomes the product number depends on the
                // CustomUseProductCodeForProductNumber configuration flag.
                ProductNumber = wishListLine.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);                
                RaisePropertyChanged(() => WishListLine);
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

        public ProductPriceDto Pricing
        {
            get => pricing;
            set
            {
                pricing = value;

                // For sale prices, the net display strings are used as given, and the unit of
                // measure comes from the line.
                if (value != null && value.IsOnSale)
                {
                    PriceValueText = value.UnitNetPriceDisplay;
                    SubtotalValueText = value.ExtendedUnitNetPriceDisplay;
                    UnitOfMeasureText = WishListLine?.UnitOfMeasure;
                }
                else
                {
                    // A line that needs a quote shows the RequiresQuote text for both price and
                    // subtotal; otherwise the extension methods derive the texts from the pricing.
                    PriceValueText = wishListLine.QuoteRequired ? LocalizationConstants.Keyword.RequiresQuote.Localized() : value.GetPriceValue();
                    SubtotalValueText = wishListLine.QuoteRequired ? LocalizationConstants.Keyword.RequiresQuote.Localized() : value.GetSubtotalValue();
                    UnitOfMeasureText = value.GetUnitOfMeasure(appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure, WishListLine?.UnitOfMeasure);
                }
                
                // The discount text is derived in both branches.
                DiscountValueText = value.GetDiscountValue();
                // Keeps the line's own Pricing in step with the value shown here.
                wishListLine.Pricing = pricing;
                RaisePropertyChanged(() => Pricing);                
            }
        }

        public string PriceValueText
        {
            get => priceValueText;
            private set
            {
                priceValueText = value;
                RaisePropertyChanged(() => PriceValueText);
            }
        }

        public string SubtotalValueText
        {
            get => subtotalValueText;
            private set
            {
                subtotalValueText = value;
                RaisePropertyChanged(() => SubtotalValueText);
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

        public AvailabilityDto Availability
        {
            get => availability;
            set
            {
                availability = value;
                // Null means inventory could not be loaded. A message type of None, or a need for
                // real-time inventory, leaves the previous text unchanged.
                if (value == null)
                {
                    AvailabilityValueText = SiteMessageConstants.ValueRealTimeInventoryLoadFail;
                }
                else if (availability.MessageType != AvailabilityMessageType.None && !availability.RequiresRealTimeInventory)
                {
                    AvailabilityValueText = Availability.Message;
                }

                RaisePropertyChanged(() => Availability);
            }
        }

        public string AvailabilityValueText
        {
            get => availabilityValueText;
            private set
            {
                availabilityValueText = value;
                RaisePropertyChanged(() => AvailabilityValueText);
            }
        }

        public bool IsLoadingPrice
        {
            get => isLoadingPrice;
            set
            {
                isLoadingPrice = value;
                RaisePropertyChanged(() => IsLoadingPrice);
            }
        }

        public bool IsLoadingInventory
        {
            get => isLoadingInventory;
            set
            {
                isLoadingInventory = value;
                RaisePropertyChanged(() => IsLoadingInventory);
            }
        }

        public string UnitOfMeasureText
        {
            get => unitOfMeasureText;
            private set
            {
                unitOfMeasureText = value;
                RaisePropertyChanged(() => UnitOfMeasureText);
            }
        }

        public MvxCommand<string> ChangeQuantityCommand
        {
            get
            {
                this.changeQuantityCommand = this.changeQuantityCommand ?? new MvxCommand<string>(this.ChangeQuantity);
                return this.changeQuantityCommand;
            }
        }

        /// <summary>
        /// Example: a line that accepts quantity entry, on a list shared to the user without
        /// AllowEditingBySharedWithUsers, gives false; on the user's own list it gives true.
        /// </summary>
        public bool CanEditQuantity => WishListLine.CanEnterQuantity && (wishList.AllowEditingBySharedWithUsers || !wishList.IsSharedList);

        public bool CanDeleteWishListLine => wishList.AllowEditingBySharedWithUsers || !wishList.IsSharedList;

        public WishListLineViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            WishList wishList,
            WishListLine wishListLine,
            ILocalStorageService localStorageService,
            ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.wishList = wishList;
            this.WishListLine = wishListLine;
            // Must follow the WishListLine assignment, because the Pricing setter reads
            // wishListLine.
            this.Pricing = this.wishListLine.Pricing;
            this.Availability = this.wishListLine.Availability;
        }

        private void ChangeQuantity(string newQuantityString)
        {
            // Empty or non-numeric input is ignored; decimal.TryParse uses the current culture, so
            // "1,5" and "1.5" parse differently by locale.
            if (string.IsNullOrEmpty(newQuantityString) || !decimal.TryParse(newQuantityString, out var newQuantity))
            {
                return;
            }

            if (newQuantity == decimal.Zero)
            {
                // Not awaited: the method returns at once, and the alert's outcome is handled when
                // the user answers.
                DisplayChangeQuantityToZeroAlert();
                return;
            }

            // Re-entering the current quantity, or lacking edit permission, raises no update.
            if (WishListLine.QtyOrdered == newQuantity || !CanEditQuantity)
            {
                return;
            }

            WishListLine.QtyOrdered = newQuantity;
            WishListLineUpdateHandler?.Invoke(WishListLine, null);
        }

        /// <summary>
        /// OK sets the quantity to zero and raises the update handler. Cancel re-raises the
        /// WishListLine change without calling the setter, so bound views show the old quantity
        /// again and the image path is not rewritten.
        /// </summary>
        private async Task DisplayChangeQuantityToZeroAlert()
        {
            var result = await platformService.DisplayAlertAsync(LocalizationConstants.Keyword.RemoveItem.Localized(), LocalizationConstants.Keyword.RemoveItemInfoMessage.Localized(),
                LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            if (result == Services.Interfaces.AlertAction.Ok)
            {
                WishListLine.QtyOrdered = 0;

                WishListLineUpdateHandler?.Invoke(WishListLine, null);
            }
            else if (result == Services.Interfaces.AlertAction.Cancel)
            {
                RaisePropertyChanged(() => WishListLine);
            }
        }
    }
}
