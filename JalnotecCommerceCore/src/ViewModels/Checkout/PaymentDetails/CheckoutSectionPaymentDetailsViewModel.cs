using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails
{
    /// <summary>
    /// Checkout step for paying: the payment method (on account, a new card entered on its own
    /// screen, or a saved card whose security code is entered here), the PO number, the store's
    /// optional job account and ship-complete fields, a promotion code and the order notes. The
    /// choices are written to the checkout's cart in UpdateCart.
    /// </summary>
    public class CheckoutSectionPaymentDetailsViewModel : CheckoutSectionViewModel
    {
        private const string JobAccountNumberPropertyName = "jobAccountNumber";
        private const string ShipCompletePropertyName = "shipComplete";

        private readonly ICartService cartService;
        private readonly INavigationState navigationState;

        private CartSettings cartSettings;
        private List<PaymentMethodDto> paymentMethods = new List<PaymentMethodDto>();
        private PaymentMethodDto selectedPaymentMethod;
        private List<Promotion> appliedPromotions = new List<Promotion>();

        /// <summary>
        /// A new card was entered and accepted on the card screen for the selected method.
        /// </summary>
        private bool isCreditCardInfoValid;

        private bool shouldPresentPaymentMethods;

        private DefaultSubtitleCellViewModel paymentMethodCell;
        private ThreeLinesCellViewModel creditCardCell;
        private TokenExCellViewModel securityCodeCell;
        private DefaultTextCellViewModel poNumberCell;
        private DefaultTextCellViewModel jobAccountCell;
        private DefaultSwitchCellViewModel shipCompleteCell;
        private DefaultTextCellViewModel promotionCodeCell;
        private DefaultTextCellViewModel orderNotesCell;

        private MvxCommand changePaymentMethodCommand;
        private MvxAsyncCommand enterCreditCardCommand;
        private MvxAsyncCommand applyPromotionCodeCommand;

        public CheckoutSectionPaymentDetailsViewModel(
            ICartService cartService,
            INavigationState navigationState,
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
            this.cartService = cartService;
            this.navigationState = navigationState;
        }

        #region Events

        /// <summary>
        /// Raised with the promotion a code has just applied to the cart.
        /// </summary>
        public event EventHandler<Promotion> OnPromotionCodeApplied;

        /// <summary>
        /// Raised when checkout may go on after waiting for this section: the saved card's security
        /// code has been turned into a token, or the user chose to continue without an unapplied
        /// promotion code.
        /// </summary>
        public event EventHandler OnShouldContinueCheckoutHandler;

        #endregion

        #region Properties

        /// <summary>
        /// The methods the cart can be paid with, as the cart's payment options list them.
        /// </summary>
        public List<PaymentMethodDto> PaymentMethods
        {
            get => this.paymentMethods;
            set
            {
                this.paymentMethods = value;
                this.RaisePropertyChanged(() => this.PaymentMethods);
            }
        }

        /// <summary>
        /// Choosing another method drops a card entered for the previous one; choosing a new card
        /// opens the card screen at once.
        /// </summary>
        public PaymentMethodDto SelectedPaymentMethod
        {
            get => this.selectedPaymentMethod;
            set
            {
                var hasChanged = !ReferenceEquals(this.selectedPaymentMethod, value);
                this.selectedPaymentMethod = value;
                this.RaisePropertyChanged(() => this.SelectedPaymentMethod);

                if (!hasChanged)
                {
                    return;
                }

                if (this.cart != null)
                {
                    this.cart.PaymentMethod = value;
                    if (this.cart.PaymentOptions != null)
                    {
                        this.cart.PaymentOptions.CreditCard = null;
                    }
                }

                this.isCreditCardInfoValid = false;
                this.SetupPaymentMethodCells();
                this.SetupSections();

                if (this.IsNewCreditCardSelected)
                {
                    this.EnterCreditCardCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Set true, then false, to make the view open the payment method picker.
        /// </summary>
        public bool ShouldPresentPaymentMethods
        {
            get => this.shouldPresentPaymentMethods;
            set
            {
                this.shouldPresentPaymentMethods = value;
                this.RaisePropertyChanged(() => this.ShouldPresentPaymentMethods);
            }
        }

        public MvxCommand ChangePaymentMethodCommand
        {
            get
            {
                this.changePaymentMethodCommand = this.changePaymentMethodCommand ?? new MvxCommand(this.ChangePaymentMethod);
                return this.changePaymentMethodCommand;
            }
        }

        public MvxAsyncCommand EnterCreditCardCommand
        {
            get
            {
                this.enterCreditCardCommand = this.enterCreditCardCommand ?? new MvxAsyncCommand(this.EnterCreditCardAsync);
                return this.enterCreditCardCommand;
            }
        }

        public MvxAsyncCommand ApplyPromotionCodeCommand
        {
            get
            {
                this.applyPromotionCodeCommand = this.applyPromotionCodeCommand ?? new MvxAsyncCommand(this.ApplyPromotionCodeAsync);
                return this.applyPromotionCodeCommand;
            }
        }

        private bool IsNewCreditCardSelected => this.selectedPaymentMethod != null && this.selectedPaymentMethod.IsCreditCard && !this.selectedPaymentMethod.IsPaymentProfile;

        private bool IsSavedCardSelected => this.selectedPaymentMethod != null && this.selectedPaymentMethod.IsPaymentProfile;

        #endregion

        #region Life cycle

        /// <summary>
        /// The cart's own method stays selected when the cart lists it; a cart offering a single
        /// method gets that one.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            this.cartSettings = await this.settingsService.GetCartSettingAsync() ?? new CartSettings();
            this.appliedPromotions = this.checkoutViewModel?.Promotion?.Promotions?.ToList() ?? new List<Promotion>();

            this.LoadPaymentMethods();
            this.CreateCells();
            this.SetupPaymentMethodCells();
            this.SetupSections();
        }

        /// <summary>
        /// Called by checkout each time it appears: when a saved card was added or changed
        /// meanwhile, the cart's payment options are read again.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            if (this.navigationState.TryGetValue(CoreConstants.CheckoutPaymentsShouldReloadKey, out var value))
            {
                this.navigationState.Remove(CoreConstants.CheckoutPaymentsShouldReloadKey);
                if (value is bool shouldReload && shouldReload && this.cart != null)
                {
                    var currentCart = await this.cartService.GetCurrentCart(false, false, false, false, false, true);
                    if (currentCart?.PaymentOptions != null)
                    {
                        this.cart.PaymentOptions = currentCart.PaymentOptions;
                        this.LoadPaymentMethods();
                        this.SetupPaymentMethodCells();
                        this.SetupSections();
                    }
                }
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                this.DetachSecurityCodeCell();
            }

            base.ViewDestroy(viewFinishing);
        }

        public override void ReloadData()
        {
            base.ReloadData();

            this.SetupSections();
        }

        /// <summary>
        /// Writes the choices of this step into the checkout's cart.
        /// </summary>
        public override void UpdateCart()
        {
            base.UpdateCart();

            if (this.cart == null)
            {
                return;
            }

            this.cart.PaymentMethod = this.selectedPaymentMethod;
            this.cart.PoNumber = this.poNumberCell.Value?.Trim();

            if (this.orderNotesCell != null)
            {
                this.cart.Notes = this.orderNotesCell.Value?.Trim();
            }

            if (this.jobAccountCell != null || this.shipCompleteCell != null)
            {
                this.cart.Properties = this.cart.Properties ?? new Dictionary<string, string>();
                if (this.jobAccountCell != null)
                {
                    this.cart.Properties[JobAccountNumberPropertyName] = this.jobAccountCell.Value?.Trim() ?? string.Empty;
                }

                if (this.shipCompleteCell != null)
                {
                    this.cart.Properties[ShipCompletePropertyName] = this.shipCompleteCell.IsEnabled.ToString().ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// A promotion code typed but not applied is not dropped silently: the user is asked
        /// whether to go on without it, and checkout goes on through OnShouldContinueCheckoutHandler.
        /// </summary>
        public override bool IsDataApplied()
        {
            if (this.promotionCodeCell == null || string.IsNullOrWhiteSpace(this.promotionCodeCell.Value))
            {
                return true;
            }

            this.AskToContinueWithoutPromotionCode();
            return false;
        }

        /// <summary>
        /// For a saved card, the security code typed into the card entry form must be turned into a
        /// token before checkout goes on; this starts that and returns true, and checkout goes on
        /// from OnShouldContinueCheckoutHandler once the token arrives. Returns false when there is
        /// nothing to wait for.
        /// </summary>
        public bool TryGenerateCvvToken()
        {
            if (!this.IsSavedCardSelected || this.securityCodeCell == null)
            {
                return false;
            }

            this.securityCodeCell.ErrorMessage = null;
            this.IsLoading = true;
            this.securityCodeCell.TryEncoding();
            return true;
        }

        #endregion

        #region Cells

        private void LoadPaymentMethods()
        {
            this.PaymentMethods = this.cart?.PaymentOptions?.PaymentMethods ?? new List<PaymentMethodDto>();

            var cartPaymentMethod = this.cart?.PaymentMethod;
            this.selectedPaymentMethod = this.PaymentMethods.FirstOrDefault(o => cartPaymentMethod != null && o.Name == cartPaymentMethod.Name)
                ?? (this.PaymentMethods.Count == 1 ? this.PaymentMethods[0] : null);
            if (this.cart != null)
            {
                this.cart.PaymentMethod = this.selectedPaymentMethod;
            }

            // A card kept in the cart from an earlier visit still counts when a new card is the
            // method.
            this.isCreditCardInfoValid = this.IsNewCreditCardSelected && this.cart?.PaymentOptions?.CreditCard?.CardNumber != null;
        }

        private void CreateCells()
        {
            // A store set up with one fixed payment method does not let the user change it.
            this.paymentMethodCell = new DefaultSubtitleCellViewModel
            {
                TestLabel = "PaymentMethod",
                Title = LocalizationConstants.Keyword.PaymentMethod.Localized(),
                HasAction = !this.appConfigurationService.CustomHaveStaticPaymentMethodInCheckoutPaymentDetails,
                ActionLink = this.ChangePaymentMethodCommand
            };

            this.poNumberCell = new DefaultTextCellViewModel
            {
                TestLabel = "PONumber",
                Hint = this.cartSettings.RequiresPoNumber ? LocalizationConstants.Keyword.PONumberRequired.Localized() : LocalizationConstants.Keyword.PONumberOptional.Localized(),
                Value = this.cart?.PoNumber,
                OnValueChanged = this.UpdateIsRequiredDataEntered
            };

            if (this.appConfigurationService.CustomHaveJobAccountNumberInCheckoutPaymentDetails)
            {
                string jobAccountNumber = null;
                this.cart?.Properties?.TryGetValue(JobAccountNumberPropertyName, out jobAccountNumber);
                this.jobAccountCell = new DefaultTextCellViewModel
                {
                    TestLabel = "JobAccount",
                    Hint = LocalizationConstants.Keyword.JobAccountOptional.Localized(),
                    Value = jobAccountNumber
                };
            }

            if (this.appConfigurationService.CustomHaveShipPartialOptionInCheckoutPaymentDetails)
            {
                this.shipCompleteCell = new DefaultSwitchCellViewModel
                {
                    TestLabel = "ShipComplete",
                    Title = LocalizationConstants.Keyword.ShipWhenOrderIsComplete.Localized()
                };
            }

            if (!this.appConfigurationService.CustomHideCheckoutPromotionCode)
            {
                this.promotionCodeCell = new DefaultTextCellViewModel
                {
                    TestLabel = "PromotionCode",
                    Hint = LocalizationConstants.Keyword.PromotionalCode.Localized(),
                    HasAction = true,
                    ActionLink = this.ApplyPromotionCodeCommand
                };
            }

            if (!this.appConfigurationService.CustomHideCheckoutOrderNotes)
            {
                this.orderNotesCell = new DefaultTextCellViewModel
                {
                    TestLabel = "OrderNotes",
                    Hint = LocalizationConstants.Keyword.OrderNotesOptional.Localized(),
                    Value = this.cart?.Notes,
                    CharactersLimit = 300
                };
            }
        }

        /// <summary>
        /// A new card shows its summary, which opens the card screen; a saved card asks for its
        /// security code when the store has a card entry form.
        /// </summary>
        private void SetupPaymentMethodCells()
        {
            this.paymentMethodCell.Value = this.selectedPaymentMethod == null
                ? LocalizationConstants.Keyword.SelectPaymentMethod.Localized()
                : (string.IsNullOrWhiteSpace(this.selectedPaymentMethod.Description) ? this.selectedPaymentMethod.Name : this.selectedPaymentMethod.Description);

            this.creditCardCell = null;
            if (this.IsNewCreditCardSelected)
            {
                var creditCard = this.cart?.PaymentOptions?.CreditCard;
                this.creditCardCell = new ThreeLinesCellViewModel
                {
                    TestLabel = "CreditCard",
                    HasAction = true,
                    ActionLink = this.EnterCreditCardCommand
                };

                if (this.isCreditCardInfoValid && creditCard != null)
                {
                    this.creditCardCell.FirstLineValue = creditCard.CardHolderName;
                    // Tokens do not end in the card's digits, so only the brand is shown.
                    this.creditCardCell.SecondLineValue = creditCard.CardType;
                    this.creditCardCell.ThirdLineValue = string.Format(LocalizationConstants.Keyword.CardExpires.Localized(), $"{creditCard.ExpirationMonth:00}/{creditCard.ExpirationYear}");
                }
                else
                {
                    this.creditCardCell.FirstLineValue = LocalizationConstants.Keyword.AddCreditCard.Localized();
                }
            }

            this.DetachSecurityCodeCell();
            if (this.IsSavedCardSelected)
            {
                this.CreateSecurityCodeCell();
            }

            this.UpdateIsRequiredDataEntered();
        }

        /// <summary>
        /// Not awaited by its callers: the cell appears once the store's card entry settings have
        /// been read. Without a card entry form no security code is asked for.
        /// </summary>
        private async void CreateSecurityCodeCell()
        {
            var paymentMethod = this.selectedPaymentMethod;
            var tokenExConfiguration = await this.appConfigurationService.GetTokenExConfiguration(paymentMethod?.Name);
            if (tokenExConfiguration == null || paymentMethod != this.selectedPaymentMethod)
            {
                return;
            }

            this.securityCodeCell = new TokenExCellViewModel(tokenExConfiguration, new TokenExStyleDto(), TokenExViewMode.Cvv, paymentMethod.CardType)
            {
                TestLabel = "SecurityCode",
                TokenExUrl = this.appConfigurationService.TokenExIFrameUrl
            };
            this.securityCodeCell.TokenExEncodeCallback += this.SecurityCodeEncoded;
            this.securityCodeCell.TokenExValidateCallback += this.SecurityCodeValidated;
            this.securityCodeCell.TokenExLoadFailedCallback += this.SecurityCodeLoadFailed;

            this.SetupSections();
        }

        private void DetachSecurityCodeCell()
        {
            if (this.securityCodeCell != null)
            {
                this.securityCodeCell.TokenExEncodeCallback -= this.SecurityCodeEncoded;
                this.securityCodeCell.TokenExValidateCallback -= this.SecurityCodeValidated;
                this.securityCodeCell.TokenExLoadFailedCallback -= this.SecurityCodeLoadFailed;
                this.securityCodeCell = null;
            }
        }

        /// <summary>
        /// Groups: payment method, purchase order details, promotion codes, order notes. Empty
        /// groups are left out.
        /// </summary>
        private void SetupSections()
        {
            if (this.paymentMethodCell == null)
            {
                return;
            }

            var sectionViewModels = new MvxObservableCollection<CellGroupViewModel>();

            var paymentCells = new MvxObservableCollection<object> { this.paymentMethodCell };
            if (this.creditCardCell != null)
            {
                paymentCells.Add(this.creditCardCell);
            }

            if (this.securityCodeCell != null)
            {
                paymentCells.Add(this.securityCodeCell);
            }

            sectionViewModels.Add(new CellGroupViewModel { Cells = paymentCells });

            var orderCells = new MvxObservableCollection<object> { this.poNumberCell };
            if (this.jobAccountCell != null)
            {
                orderCells.Add(this.jobAccountCell);
            }

            if (this.shipCompleteCell != null)
            {
                orderCells.Add(this.shipCompleteCell);
            }

            sectionViewModels.Add(new CellGroupViewModel { Cells = orderCells });

            if (this.promotionCodeCell != null)
            {
                var promotionCells = new MvxObservableCollection<object> { this.promotionCodeCell };
                foreach (var promotion in this.appliedPromotions)
                {
                    promotionCells.Add(new DefaultSubtitleCellViewModel
                    {
                        Title = string.Format(LocalizationConstants.Keyword.PromoName.Localized(), promotion.Name),
                        Value = $"- {promotion.AmountDisplay}",
                        HasAction = false
                    });
                }

                sectionViewModels.Add(new CellGroupViewModel { Cells = promotionCells });
            }

            if (this.orderNotesCell != null)
            {
                sectionViewModels.Add(new CellGroupViewModel { Cells = new MvxObservableCollection<object> { this.orderNotesCell } });
            }

            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = sectionViewModels
            };

            // ShouldReload tells the view to measure the list again.
            this.ShouldReload = true;
            this.shouldReload = false;
        }

        /// <summary>
        /// A payment method is needed; a new card must have been entered, and a store that
        /// requires a PO number needs one.
        /// </summary>
        private void UpdateIsRequiredDataEntered()
        {
            var isRequiredDataEntered = this.selectedPaymentMethod != null;
            isRequiredDataEntered &= !this.IsNewCreditCardSelected || this.isCreditCardInfoValid;
            isRequiredDataEntered &= this.cartSettings == null || !this.cartSettings.RequiresPoNumber || !string.IsNullOrWhiteSpace(this.poNumberCell?.Value);

            this.IsRequiredDataEntered = isRequiredDataEntered;
        }

        #endregion

        #region Actions

        private void ChangePaymentMethod()
        {
            if (this.PaymentMethods == null || this.PaymentMethods.Count == 0)
            {
                return;
            }

            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            // The view reacts to the true/false pulse and opens the payment method picker once.
            this.ShouldPresentPaymentMethods = true;
            this.ShouldPresentPaymentMethods = false;
        }

        /// <summary>
        /// The card screen writes the card into the cart; a billing address typed there replaces
        /// the cart's bill-to for this order.
        /// </summary>
        private async Task EnterCreditCardAsync()
        {
            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            var result = await this.navigationService.Navigate<CheckoutCreditCardViewModel, CheckoutCreditCardParameter, CheckoutCreditCardResult>(new CheckoutCreditCardParameter
            {
                BillingAdrress = this.cart?.BillTo,
                Cart = this.cart
            });

            if (result == null || result.IsCanceled)
            {
                return;
            }

            this.isCreditCardInfoValid = result.IsCCInfoValid;
            if (result.OneTimeBillingAddress != null && this.cart != null)
            {
                this.cart.BillTo = result.OneTimeBillingAddress;
            }

            this.SetupPaymentMethodCells();
            this.SetupSections();
        }

        /// <summary>
        /// A code the store does not know marks the field invalid; an applied one is listed below
        /// the field, which is emptied, and checkout is told so it can show the new totals.
        /// </summary>
        private async Task ApplyPromotionCodeAsync()
        {
            var promotionCode = this.promotionCodeCell?.Value?.Trim();
            if (string.IsNullOrEmpty(promotionCode))
            {
                return;
            }

            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            this.IsLoading = true;
            var promotion = await this.cartService.ApplyPromotion(promotionCode);
            this.IsLoading = false;

            if (promotion == null)
            {
                this.promotionCodeCell.ErrorMessage = LocalizationConstants.Keyword.InvalidPromotionCode.Localized();
                this.promotionCodeCell.IsValid = false;
                return;
            }

            this.promotionCodeCell.Value = null;
            this.appliedPromotions.Add(promotion);
            this.platformService.DisplayToast(LocalizationConstants.Keyword.PromotionApplied.Localized());

            this.OnPromotionCodeApplied?.Invoke(this, promotion);

            this.SetupSections();
        }

        private async void AskToContinueWithoutPromotionCode()
        {
            var answer = await this.platformService.DisplayAlertAsync(
                string.Empty,
                LocalizationConstants.Keyword.PromotionNotAppliedContinue.Localized(),
                LocalizationConstants.Keyword.Continue.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());
            if (answer != AlertAction.Ok)
            {
                return;
            }

            this.promotionCodeCell.Value = null;

            // The saved card's security code still has to become a token before checkout goes on.
            if (!this.TryGenerateCvvToken())
            {
                this.OnShouldContinueCheckoutHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only the security code token is sent for a saved card; the card itself is the payment
        /// method.
        /// </summary>
        private void SecurityCodeEncoded(object sender, Tuple<string, string, string> cardData)
        {
            this.InvokeOnMainThread(() =>
            {
                this.IsLoading = false;
                if (this.cart != null)
                {
                    this.cart.PaymentOptions = this.cart.PaymentOptions ?? new PaymentOptionsDto();
                    this.cart.PaymentOptions.CreditCard = new CreditCardDto
                    {
                        CardType = this.selectedPaymentMethod?.CardType,
                        SecurityCode = cardData.Item2
                    };
                }

                this.OnShouldContinueCheckoutHandler?.Invoke(this, EventArgs.Empty);
            });
        }

        private void SecurityCodeValidated(object sender, bool isValid)
        {
            if (isValid)
            {
                return;
            }

            this.InvokeOnMainThread(async () =>
            {
                this.IsLoading = false;
                this.securityCodeCell.ErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoSecurityCodeInvalid, SiteMessageConstants.DefaultValueCreditCardInfoSecurityCodeInvalid);
            });
        }

        private void SecurityCodeLoadFailed(object sender, EventArgs e)
        {
            this.InvokeOnMainThread(async () =>
            {
                this.IsLoading = false;
                this.securityCodeCell.ErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NamePCIRequestError, SiteMessageConstants.DefaultValuePCIRequestErrorDefault);
            });
        }

        #endregion
    }
}
