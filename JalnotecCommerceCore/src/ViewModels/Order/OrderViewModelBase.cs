/*
 * Shared base for paged order screens that lets the user add every line of the order given by
 * CurrentOrder back to the cart. DisplayReorderAllProductsConfirmationAlert tracks the reorder
 * selection, asks for confirmation, and on OK calls ReorderAllProducts. ReorderAllProducts submits
 * all lines in one request, marks the cart non-empty on success, and gives haptic feedback and a
 * site-message toast for either outcome. Every analytics event passes through
 * SetupCurrentOrderAnalyticsEvent, which tags it with the current order's identifiers when one
 * exists.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    using Order = Jalnotec.Commerce.API.Models.Order;

    public abstract class OrderViewModelBase<TParameter> : PagingViewModelBase<TParameter, Order, Order> where TParameter : class
    {
        protected readonly ICartService cartService;
        protected readonly IHapticFeedbackService hapticFeedbackService;
        protected readonly IOrderService orderService;
        protected override string ScreenName => AnalyticsConstants.ScreenNameOrders;
        /// <summary>
        /// Null here; subclasses that show a single order override it, and analytics then include
        /// that order's identifiers.
        /// </summary>
        protected virtual Order CurrentOrder => null;

        protected OrderViewModelBase(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, IHapticFeedbackService hapticFeedbackService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ICartService cartService, ILocalStorageService localStorageService, IOrderService orderService, ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.cartService = cartService;
            this.hapticFeedbackService = hapticFeedbackService;
            this.orderService = orderService;
        }

        protected async Task DisplayReorderAllProductsConfirmationAlert()
        {
            AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventSelectReorder, ScreenName);
            SetupCurrentOrderAnalyticsEvent(analyticsEvent);
            trackingService.TrackEvent(analyticsEvent);

            var alertAction = await platformService.DisplayAlertAsync(string.Empty, LocalizationConstants.Keyword.AddOrderContentToCart.Localized(), LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            // An alert result other than OK or Cancel does nothing.
            if (alertAction == Services.Interfaces.AlertAction.Ok)
            {
                await ReorderAllProducts();
            }
            else if (alertAction == Services.Interfaces.AlertAction.Cancel)
            {
                AnalyticsEvent analyticsEventCancel = new AnalyticsEvent(AnalyticsConstants.EventCancelReorder, ScreenName);
                SetupCurrentOrderAnalyticsEvent(analyticsEventCancel);
                trackingService.TrackEvent(analyticsEventCancel);
            }
        }

        private async Task ReorderAllProducts()
        {
            // Builds one cart line per order line with empty properties. A null ProductId becomes
            // Guid.Empty, while a string that is not a GUID makes Guid.Parse throw.
            List<AddCartLine> addCartLines = CurrentOrder.OrderLines
                .Select(o => new AddCartLine
                {
                    ProductId = o.ProductId != null
                        ? System.Guid.Parse(o.ProductId)
                        : System.Guid.Empty,
                    QtyOrdered = o.QtyOrdered,
                    UnitOfMeasure = o.UnitOfMeasure,
                    Properties = new Properties()
                }).ToList();
            var cartLines = await cartLineService.AddCartLineCollection(addCartLines);

            string messageValue;
            string messageKey;

            // Any returned line counts as success; a null or empty result takes the failure path.
            if (cartLines != null && cartLines.Count > 0)
            {
                AnalyticsEvent analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventReorder, ScreenName);
                SetupCurrentOrderAnalyticsEvent(analyticsEvent);
                trackingService.TrackEvent(analyticsEvent);

                // Sets the shared cart flag directly, so the cart state reflects the added lines
                // without fetching the cart again.
                this.cartService.IsCartEmpty = false;
                this.hapticFeedbackService.PerformFeedback(HapticType.Success);

                messageKey = SiteMessageConstants.NameAddToCartSuccess;
                messageValue = SiteMessageConstants.DefaultValueAddToCartSuccess;
            }
            else
            {
                this.hapticFeedbackService.PerformFeedback(HapticType.Error);

                messageKey = SiteMessageConstants.NameAddToCartFail;
                messageValue = SiteMessageConstants.DefaultValueAddToCartFail;
            }

            // Looks up the site message by key, passing the built-in default text for success or
            // failure.
            var message = await this.websiteService.GetSiteMessage(messageKey, messageValue);
            platformService.DisplayToast(message);
        }

        /// <summary>
        /// Changes the passed event in place, so callers can ignore the return value. Without a
        /// current order it returns null, and the event is tracked without order identifiers.
        /// </summary>
        protected AnalyticsEvent SetupCurrentOrderAnalyticsEvent(AnalyticsEvent analyticsEvent)
        {
            if (CurrentOrder != null)
            {
                // Missing ids are sent as empty strings rather than null.
                analyticsEvent
                    .WithProperty(AnalyticsConstants.EventPropertyOrderId, CurrentOrder.Id ?? string.Empty)
                    .WithProperty(AnalyticsConstants.EventPropertyErpOrderNumber, CurrentOrder.ErpOrderNumber ?? string.Empty)
                    .WithProperty(AnalyticsConstants.EventPropertyWebOrderNumber, CurrentOrder.WebOrderNumber ?? string.Empty);

                return analyticsEvent;
            }

            return null;
        }
    }
}
