/*
 * Runs the checkout screen for the cart passed in by the parent CartViewModel. Initialize loads
 * either the shopper's current cart or, in accept-quote mode, the parent's cart by id, and keeps
 * it in TempCart. It then builds three sections in fixed order: billing/shipping, payment details
 * and review order. Each section receives this view model through Prepare and reads or edits the
 * shared TempCart. Continue advances ExpandedSectionIndex through the sections, and past the last
 * one it submits TempCart and shows a confirmation view model. Prepare must run before Initialize,
 * and section event handlers are detached before every close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Checkout.BillingAndShipping;
using Jalnotec.Commerce.Core.ViewModels.Checkout.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using Jalnotec.Commerce.Core.ViewModels.Checkout.ReviewOrder;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout
{
    using Cart = Jalnotec.Commerce.API.Models.Cart;

    /// <summary>
    /// Navigated to with the parent CartViewModel; closes with a CheckoutResult whose IsCompleted
    /// is true from DoneCommand and CloseAfterOrder, and with no result from cancel or offline
    /// closes.
    /// </summary>
    public class CheckoutViewModel : ViewModelBase<CartViewModel, CheckoutResult>
    {
        #region --- Fields ---

        private readonly ILocatorService locatorService;
        private readonly ICartService cartService;
        private readonly ISessionService sessionService;
        private readonly IAddressService addressService;

        private CartViewModel parentViewModel;
        private CheckoutSectionPaymentDetailsViewModel paymentDetailsViewModel;

        /// <summary>
        /// Working cart shared with the section view models; SubmitCartAsync sends it when the
        /// order is placed.
        /// </summary>
        public Cart TempCart;
        /// <summary>
        /// Loaded only in non-quote mode (Initialize and PromotionCodeApplied); UpdateSummary reads
        /// it to build the promotion label and amount.
        /// </summary>
        public PromotionCollectionModel Promotion;

        #endregion
        
        #region --- Properties ---

        /// <summary>
        /// Set only by PlaceOrder after a successful submit, before CurrentCheckoutState switches
        /// to OrderPlaced.
        /// </summary>
        private CheckoutConfirmationViewModel confirmationViewModel;
        public CheckoutConfirmationViewModel ConfirmationViewModel
        {
            get => confirmationViewModel;
            set
            {
                confirmationViewModel = value;
                RaisePropertyChanged(() => ConfirmationViewModel);
            }
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameCheckout;


        // --- Buttons ---

        private MvxCommand cancelButtonCommand;
        /// <summary>
        /// The cancel command closes immediately once the order is placed; before that it asks for
        /// confirmation first.
        /// </summary>
        public MvxCommand CancelButtonCommand => cancelButtonCommand ?? (cancelButtonCommand = new MvxCommand(CancelButton));

        private MvxAsyncCommand doneButtonCommand;
        public MvxAsyncCommand DoneButtonCommand => doneButtonCommand ?? (doneButtonCommand = new MvxAsyncCommand(DoneCommand));

        private List<CheckoutSectionViewModel> sections;
        public List<CheckoutSectionViewModel> Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        private string continueButtonTitle;
        public string ContinueButtonTitle
        {
            get => continueButtonTitle;
            set
            {
                continueButtonTitle = value;
                RaisePropertyChanged(() => ContinueButtonTitle);
            }
        }

        /// <summary>
        /// Index into Sections of the expanded step; Continue, SetupContinueButton and
        /// SectionIsRequiredDataEnteredPropertyChanged all read the section at this index.
        /// </summary>
        private int expandedSectionIndex;    
        public int ExpandedSectionIndex
        {
            get => expandedSectionIndex;
            set
            {
                expandedSectionIndex = value;
                RaisePropertyChanged(() => ExpandedSectionIndex);
            }
        }

        private MvxAsyncCommand continueCommand;
        public MvxAsyncCommand ContinueCommand => continueCommand ?? (continueCommand = new MvxAsyncCommand(TryContinue));
        
        private string subtotalInfo;
        public string SubtotalInfo
        {
            get => subtotalInfo;
            set
            {
                subtotalInfo = value;
                RaisePropertyChanged(() => SubtotalInfo);
            }
        }

        private string promotionInfo;
        public string PromotionInfo
        {
            get => promotionInfo;
            set
            {
                promotionInfo = value;
                RaisePropertyChanged(() => PromotionInfo);
            }
        }

        private string promotionValue;
        public string PromotionValue
        {
            get => promotionValue;
            set
            {
                promotionValue = value;
                RaisePropertyChanged(() => PromotionValue);
            }
        }

        private bool isContinueEnabled ;
        public bool IsContinueEnabled
        {
            get => isContinueEnabled ;
            set
            {
                isContinueEnabled  = value;
                RaisePropertyChanged(() => IsContinueEnabled );
            }
        }

        private CheckoutState currentCheckoutState;
        public CheckoutState CurrentCheckoutState
        {
            get => currentCheckoutState;
            set
            {
                currentCheckoutState = value;

                // Only the two enum states set Title here; ReloadLocalization can set Title back
                // to the checkout text later.
                switch (value)
                {
                    case CheckoutState.ReviewOrder:
                        Title = LocalizationConstants.Keyword.Checkout.Localized();
                        break;
                    case CheckoutState.OrderPlaced:
                        Title = LocalizationConstants.Keyword.OrderConfirmation.Localized();
                        break;
                }
                RaisePropertyChanged(() => CurrentCheckoutState);
            }
        }

        #endregion

        /// <summary>
        /// Assigns the backing field, so no PropertyChanged is raised for ExpandedSectionIndex;
        /// only the continue button title and enabled state are recomputed.
        /// </summary>
        public void ViewSelectSection(int index)
        {
            expandedSectionIndex = index;

            SetupContinueButton();
        }

        #region --- Constructors ---

        public CheckoutViewModel(
            IPlatformService platformService,
            ILocatorService locatorService,
            ICartService cartService,
            ISessionService sessionService,
            IAddressService addressService,
            ITrackingService trackingService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService) : base(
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
            this.locatorService = locatorService;
            this.cartService = cartService;
            this.sessionService = sessionService;
            this.addressService = addressService;
        }

        /// <summary>
        /// Stores the parent, which Initialize, PatchCart and SetupContinueButton dereference, so
        /// this must run before Initialize.
        /// </summary>
        public override void Prepare(CartViewModel cartViewModel)
        {
            base.Prepare();

            parentViewModel = cartViewModel;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            IsLoading = true;

            CurrentCheckoutState = CheckoutState.ReviewOrder;

            Cart currentCart;

            if (!parentViewModel.IsAcceptQuote)
            {
                await sessionService.GetCurrentSession();

                // The returned cart is kept as TempCart itself, so every section edits this same
                // instance.
                currentCart = await cartService.GetCurrentCart(true, true, true, true, true, true);
                TempCart = currentCart;

                if (parentViewModel.ShouldRemoveCartLinesQuoteRequired)
                {
                    // Quote-required lines are removed only from the local TempCart; no server
                    // update is made here. The loop runs backwards so removals don't shift
                    // unvisited indices: for [A, B(quote), C], i=2 keeps C, i=1 removes B, i=0
                    // keeps A.
                    var quoteRequiredCartLines = TempCart.CartLines.Where(x => x.QuoteRequired).ToList();
                    for (var i = TempCart.CartLines.Count - 1; i >= 0; i--)
                    {
                        if (quoteRequiredCartLines.Any(x => x.Id.Equals(TempCart.CartLines[i].Id)))
                        {
                            TempCart.CartLines.Remove(TempCart.CartLines[i]);
                        }
                    }
                }

                // Promotions are fetched only in this branch, so in accept-quote mode Promotion
                // stays unset and UpdateSummary shows no promotion text.
                Promotion = await cartService.GetCurrentCartPromotions();
            }
            else
            {
                // Accept-quote mode reloads the parent's cart by id; a null or non-GUID id makes
                // Guid.Parse in ReloadCardData throw.
                currentCart = await ReloadCardData(parentViewModel.Cart?.Id);
                TempCart = currentCart;
            }
            
            // Runs before the sections exist, because it needs only TempCart and Promotion.
            UpdateSummary();

            // This local list hides the field of the same name; the field is set only through
            // Sections after all three sections are initialized, so bindings see the complete list
            // at once.
            var sections = new List<CheckoutSectionViewModel>();

            // Order matters: index 0 must be billing/shipping, because
            // UnsubscribeFromEventHandlers finds it by position. Each section gets Prepare(this)
            // before its Initialize.
            billingShippingViewModel = locatorService.Construct<CheckoutSectionBillingShippingViewModel>();
            billingShippingViewModel.Prepare(this);
            billingShippingViewModel.IsRequiredDataEnteredPropertyChanged += SectionIsRequiredDataEnteredPropertyChanged;
            await billingShippingViewModel.Initialize();
            sections.Add(billingShippingViewModel);

            // Payment details is the only section that also raises promotion-applied and
            // continue-checkout events back to this view model.
            paymentDetailsViewModel = locatorService.Construct<CheckoutSectionPaymentDetailsViewModel>();
            paymentDetailsViewModel.Prepare(this);
            paymentDetailsViewModel.IsRequiredDataEnteredPropertyChanged += SectionIsRequiredDataEnteredPropertyChanged;
            paymentDetailsViewModel.OnPromotionCodeApplied += PromotionCodeApplied;
            paymentDetailsViewModel.OnShouldContinueCheckoutHandler += ContinueHandler;
            await paymentDetailsViewModel.Initialize();
            sections.Add(paymentDetailsViewModel);

            // The review section has no IsRequiredDataEntered subscription, so its state is read
            // only when SetupContinueButton runs.
            reviewOrderViewModel = locatorService.Construct<CheckoutSectionReviewOrderViewModel>();
            reviewOrderViewModel.Prepare(this);
            await reviewOrderViewModel.Initialize();
            sections.Add(reviewOrderViewModel);

            Sections = sections;

            // Must follow the Sections assignment, since SetupContinueButton indexes Sections.
            SetupContinueButton();

            // Called after the sections exist so their titles are set; it also resets Title to the
            // checkout text.
            ReloadLocalization();

            IsLoading = false;
        }

        #endregion

        #region --- Commands ---

        #endregion

        #region --- Actions ---

        /// <summary>
        /// Forwards appearance to the payment section; before Initialize builds it, the
        /// null-conditional skips the call.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            paymentDetailsViewModel?.ViewAppearing();
        }

        /// <summary>
        /// Detaches what Initialize attached. It does nothing if Sections was never set, and it
        /// locates the billing/shipping section only by its position 0.
        /// </summary>
        private void UnsubscribeFromEventHandlers()
        {
            if (sections != null)
            {
                if (paymentDetailsViewModel != null)
                {
                    paymentDetailsViewModel.IsRequiredDataEnteredPropertyChanged -= SectionIsRequiredDataEnteredPropertyChanged;
                    paymentDetailsViewModel.OnPromotionCodeApplied -= PromotionCodeApplied;
                    paymentDetailsViewModel.OnShouldContinueCheckoutHandler -= ContinueHandler;
                }

                if (sections.Count > 0 && sections[0] is CheckoutSectionBillingShippingViewModel section)
                {
                    section.IsRequiredDataEnteredPropertyChanged -= SectionIsRequiredDataEnteredPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Flags the parent to return to shopping, then closes with a completed result.
        /// </summary>
        public async Task CloseAfterOrder()
        {
            parentViewModel.ShouldGoToShop = true;
            UnsubscribeFromEventHandlers();
            await navigationService.Close(this, new CheckoutResult { IsCompleted = true });
        }

        private CheckoutSectionBillingShippingViewModel billingShippingViewModel;
        private CheckoutSectionReviewOrderViewModel reviewOrderViewModel;

        /// <summary>
        /// Saves the cart, then copies only tax, shipping and grand-total fields back into
        /// TempCart, so other fields edited locally in TempCart are not overwritten by the server
        /// copy. In accept-quote mode those fields come from the quote's cart reloaded by id.
        /// </summary>
        public async Task PatchCart(Cart cart)
        {
            // Unlike Initialize, PatchCart leaves TempCart as it is and only copies totals into
            // it.
            IsLoading = true;

            // The cart returned by the update is not used; fresh totals are fetched by the next
            // call instead.
            await cartService.UpdateCart(cart);

            if (!parentViewModel.IsAcceptQuote)
            {
                // Despite the name, this holds the awaited cart, not a task; a null cart leaves
                // TempCart's totals unchanged.
                var getCurrentCartTask = await cartService.GetCurrentCart(true, true, true, true, true, true);

                if (getCurrentCartTask != null)
                {
                    UpdatePaymentDetails(getCurrentCartTask);
                }
            }
            else
            {
                var currentCart = await ReloadCardData(cart?.Id);
                UpdatePaymentDetails(currentCart);
            }
            
            UpdateSummary();

            IsLoading = false;
        }

        /// <summary>
        /// Requests the cart with cart lines, cost codes, shipping, tax, carriers and payment
        /// options expanded. Guid.Parse throws ArgumentNullException on null and FormatException on
        /// a malformed id.
        /// </summary>
        private async Task<Cart> ReloadCardData(string cardId)
        {
            var cartDetailQueryParameters = new CartDetailQueryParameters
            {
                CartId = Guid.Parse(cardId),
                Expand = new List<string> { "cartlines", "costcodes", "shipping", "tax", "carriers", "paymentoptions" }
            };

            return await cartService.GetCart(cartDetailQueryParameters);
        }

        /// <summary>
        /// Ignores the sender and re-reads the expanded section, so a change raised by a collapsed
        /// section still re-evaluates the currently expanded one; a missing list or out-of-range
        /// index disables continue.
        /// </summary>
        private void SectionIsRequiredDataEnteredPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Sections == null || expandedSectionIndex >= Sections.Count ){
                IsContinueEnabled = false;
                return;
            }

            var currentSection = Sections[expandedSectionIndex];
            IsContinueEnabled = currentSection.IsRequiredDataEntered;
        }

        /// <summary>
        /// An async void event handler: in quote mode it does nothing; otherwise it refreshes the
        /// totals first and then the promotion list, before rebuilding the summary.
        /// </summary>
        private async void PromotionCodeApplied(object sender, Promotion e)
        {
            if (parentViewModel.IsAcceptQuote)
                return;
            
            // Update cart
            var cart = await cartService.GetCurrentCart(true, true, true, true, true, true);
            
            if (cart != null)
            {
                UpdatePaymentDetails(cart);
            }

            // Update summary
            Promotion = await cartService.GetCurrentCartPromotions();
            UpdateSummary();
        }

        /// <summary>
        /// Copies only the six tax, shipping and grand-total fields; TempCart must already be set.
        /// </summary>
        private void UpdatePaymentDetails(Cart cart)
        {
            TempCart.TotalTax = cart.TotalTax;
            TempCart.TotalTaxDisplay = cart.TotalTaxDisplay;
            TempCart.ShippingAndHandling = cart.ShippingAndHandling;
            TempCart.ShippingAndHandlingDisplay = cart.ShippingAndHandlingDisplay;
            TempCart.OrderGrandTotal = cart.OrderGrandTotal;
            TempCart.OrderGrandTotalDisplay = cart.OrderGrandTotalDisplay;
        }

        /// <summary>
        /// SubtotalInfo shows the grand total display string. With no promotions it returns early,
        /// so earlier PromotionInfo and PromotionValue values stay as they were.
        /// </summary>
        private void UpdateSummary()
        {
            SubtotalInfo = TempCart?.OrderGrandTotalDisplay;

            var promotions = Promotion?.Promotions;
            if (promotions == null || promotions.Count == 0)
            {
                return;
            }
            
            // The label names the last promotion. With three promotions whose last is "SAVE10",
            // the "more" format gets "SAVE10" and 2.
            var lastPromotion = promotions.Last();
            var promotionLabelText = string.Empty;
            if (promotions.Count > 1)
            {
                promotionLabelText = string.Format(LocalizationConstants.Keyword.PromoCodesMore.Localized(), lastPromotion.Name, promotions.Count-1);
            }
            else
            {
                promotionLabelText = string.Format(LocalizationConstants.Keyword.PromoCodes.Localized(), lastPromotion.Name);
            }
            
            // The amount is the sum of all promotions, and the currency symbol is the first
            // character of the first promotion's AmountDisplay. Amounts 5 and 2.5 with "$5.00"
            // give "- $7.50". ToString uses the current culture's decimal separator.
            var promotionValue = promotions.Sum(x => x.Amount);
            var firstPromotion = promotions.First();
            var currencySymbol = string.Empty;
            if (!string.IsNullOrEmpty(firstPromotion.AmountDisplay))
            {
                currencySymbol = firstPromotion.AmountDisplay.Substring(0, 1);    
            }
            

            PromotionInfo = promotionLabelText;
            PromotionValue = "- " + currencySymbol + promotionValue.ToString("0.00");
        }

        /// <summary>
        /// Handles the continue button. When offline it closes checkout and then shows the offline
        /// popup. Otherwise it can stop before advancing at either of two checks.
        /// </summary>
        private async Task TryContinue()
        {
            RefreshOnlineStatus();
            if (IsOffline)
            {
                UnsubscribeFromEventHandlers();
                await navigationService.Close(this);
                DisplayOfflinePopup();
                return;
            }

            // The IsDataApplied gate applies only when the app configuration does not hide the
            // promotion code.
            var currentSection = Sections[expandedSectionIndex];
            
            // if promotion code not applied and is not hidden
            if (!this.appConfigurationService.CustomHideCheckoutPromotionCode &&
                !currentSection.IsDataApplied())
            {
                return;
            }

            // if payment details and must collect cvv - attempt to tokenize it by executing tryGenerateCvvToken instead
            if (currentSection is CheckoutSectionPaymentDetailsViewModel && paymentDetailsViewModel.TryGenerateCvvToken())
            {
                return;
            }
            
            await Continue();
        }

        /// <summary>
        /// An async void handler for the payment section's continue event; it skips the checks in
        /// TryContinue.
        /// </summary>
        private async void ContinueHandler(object sender, EventArgs args)
        {
            await Continue();
        }

        /// <summary>
        /// Commits the expanded section into the cart, then either moves on or places the order.
        /// With three sections, index 1 gives nextInd 2, so review reloads and expands; index 2
        /// gives nextInd 3, which is greater than 2, so PlaceOrder runs.
        /// </summary>
        private async Task Continue()
        {
            Sections[expandedSectionIndex].UpdateCart();

            var nextInd = expandedSectionIndex + 1;

            if (nextInd > Sections.Count - 1)
            {
                await PlaceOrder();
            }
            else
            {
                var index = Math.Min(Sections.Count - 1, nextInd);

                Sections[index].ReloadData();

                ExpandedSectionIndex = index;

                SetupContinueButton();
            }
        }

        /// <summary>
        /// An async void method: the title is set at once, but IsContinueEnabled is set only after
        /// the cart settings load. Reaching the last section sends an add-payment-info analytics
        /// event every time this runs there.
        /// </summary>
        private async void SetupContinueButton()
        {
            if (ExpandedSectionIndex == Sections.Count - 1)
            {
                ContinueButtonTitle = LocalizationConstants.Keyword.PlaceYourOrder.Localized();
                var evnt = new AnalyticsEvent(AnalyticsConstants.EventAddPaymentInfo, ScreenName)
                    .WithProperty("bill_to_id",TempCart.BillTo?.Id)
                    .WithProperty("ship_to_id",TempCart.ShipTo?.Id);
                trackingService.TrackEvent(evnt);
            }
            else {
                ContinueButtonTitle = LocalizationConstants.Keyword.Continue.Localized();
            }

            var cartSettings = await settingsService.GetCartSettingAsync();
            
            // In accept-quote mode without a required PO number, continue is enabled whatever the
            // section reports.
            if (parentViewModel.IsAcceptQuote && !cartSettings.RequiresPoNumber)
            {
                IsContinueEnabled = true;
            }
            else
            {
                var currentSection = Sections[ExpandedSectionIndex];
                IsContinueEnabled = currentSection.IsRequiredDataEntered; 
            }
        }

        /// <summary>
        /// Once the order is placed it closes without asking; before that, the alert Task is
        /// started but not awaited.
        /// </summary>
        private void CancelButton()
        {
            if (CurrentCheckoutState == CheckoutState.OrderPlaced)
            {
                UnsubscribeFromEventHandlers();
                navigationService.Close(this);
            }
            else
            {
                DisplayCancelCheckoutAlert();
            }
        }

        private async Task DoneCommand()
        {
            UnsubscribeFromEventHandlers();
            await navigationService.Close(this, new CheckoutResult {IsCompleted = true});
        }

        /// <summary>
        /// A null submit result shows an order-failed alert and leaves the user on the current
        /// section. On success the confirmation view model is initialized before it is assigned,
        /// and only then does the state switch to OrderPlaced.
        /// </summary>
        private async Task PlaceOrder()
        {
            IsLoading = true;

            var submitResult = await SubmitCartAsync();

            IsLoading = false;

            if (submitResult == null)
            {
                platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.OrderFailed.Localized(), LocalizationConstants.Keyword.OK.Localized());
            }
            else
            {
                Title = LocalizationConstants.Keyword.OrderConfirmation.Localized();
                var viewModel = locatorService.Construct<CheckoutConfirmationViewModel>();
                viewModel.Prepare(this);

                // The ERP order number is preferred; the cart's own order number is used only when
                // that is null or empty.
                if (!string.IsNullOrEmpty(submitResult.ErpOrderNumber))
                {
                    viewModel.OrderNumber = submitResult.ErpOrderNumber;
                }
                else
                {
                    viewModel.OrderNumber = submitResult.OrderNumber;
                }

                await viewModel.Initialize();
                ConfirmationViewModel = viewModel;
                CurrentCheckoutState = CheckoutState.OrderPlaced;
                
                TrackPurchaseEvent(submitResult);
            }
        }

        /// <summary>
        /// Bill-to and ship-to ids are always attached; coupon, currency, value, tax, shipping and
        /// transaction id are added only when their string form is non-empty.
        /// </summary>
        private void TrackPurchaseEvent(Cart result)
        {
            var analytics = new AnalyticsEvent(AnalyticsConstants.EventEcommercePurchase,ScreenName)
                .WithProperty("bill_to_id", result.BillTo?.Id)
                .WithProperty("ship_to_id", result.ShipTo?.Id);

            if (!string.IsNullOrEmpty(result.PromotionCode))
                analytics.WithProperty(AnalyticsConstants.EventPropertyCoupon, result.PromotionCode);
            if (!string.IsNullOrEmpty(result.CurrencySymbol))
                analytics.WithProperty(AnalyticsConstants.EventPropertyCurrency, result.CurrencySymbol);
            if (!string.IsNullOrEmpty(result.OrderGrandTotal.ToString()))
                analytics.WithProperty(AnalyticsConstants.EventPropertyValue, result.OrderGrandTotal.ToString());
            if (!string.IsNullOrEmpty(result.TotalTax.ToString()))
                analytics.WithProperty(AnalyticsConstants.EventPropertyTax, result.TotalTax.ToString());
            if (!string.IsNullOrEmpty(result.ShippingAndHandling.ToString()))
                analytics.WithProperty(AnalyticsConstants.EventPropertyShipping, result.ShippingAndHandling.ToString());
            if (!string.IsNullOrEmpty(result.OrderNumber))
                analytics.WithProperty(AnalyticsConstants.EventPropertyTransactionId, result.OrderNumber);

            trackingService.TrackEvent(analytics);
        }

        /// <summary>
        /// Only an OK answer closes checkout, with no result; any other answer leaves checkout
        /// open.
        /// </summary>
        private async Task DisplayCancelCheckoutAlert()
        {
            var alertResult = await platformService.DisplayAlertAsync(string.Empty, LocalizationConstants.Keyword.CancelCheckout.Localized(), LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized());

            if (alertResult == AlertAction.Ok)
            {
                UnsubscribeFromEventHandlers();
                await navigationService.Close(this);
            }
        }

        /// <summary>
        /// Sets Status from RequiresApproval before anything else, so TempCart keeps that status
        /// even if the address post fails. A new ship-to is saved first under the bill-to id and
        /// replaced by the saved address. A null saved address returns null, which PlaceOrder
        /// treats as a failed order.
        /// </summary>
        private async Task<Cart> SubmitCartAsync()
        {
            TempCart.Status = TempCart.RequiresApproval ? CartStatus.AwaitingApproval.ToString() : CartStatus.Submitted.ToString();

            if (TempCart.ShipTo != null && TempCart.ShipTo.IsNew)
            {
                var shipTo = await addressService.PostShipToAddressAsync(TempCart.BillTo?.Id, TempCart.ShipTo);        
                if (shipTo == null)
                {
                    return null;
                }

                TempCart.ShipTo = shipTo;   
            }

            var submittedCart = await cartService.UpdateCart(TempCart);

            return submittedCart;
        }

        /// <summary>
        /// The null checks let this run before Initialize has built the sections.
        /// </summary>
        protected override void ReloadLocalization()
        {
            Title = LocalizationConstants.Keyword.Checkout.Localized();
            CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            
            if (billingShippingViewModel != null)
                billingShippingViewModel.SectionTitle = LocalizationConstants.Keyword.BillingShipping.Localized();

            if (paymentDetailsViewModel != null)
                paymentDetailsViewModel.SectionTitle = LocalizationConstants.Keyword.PaymentDetails.Localized();

            if (reviewOrderViewModel != null)
                reviewOrderViewModel.SectionTitle = LocalizationConstants.Keyword.ReviewOrder.Localized();
        }

        #endregion

        #region --- Nested classes ---

        /// <summary>
        /// ReviewOrder covers every section step; OrderPlaced is set only after a successful submit
        /// and changes how cancel behaves.
        /// </summary>
        public enum CheckoutState
        {
            ReviewOrder,
            OrderPlaced
        }

        #endregion
    }
}
