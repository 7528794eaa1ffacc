/*
 * Collects a payment card for checkout and writes it into the cart passed in. Initialize builds
 * the cells once: a card-entry form cell when the app configuration returns its settings,
 * otherwise plain number and security-code fields, plus expiry pickers, an optional save switch,
 * and a billing-address switch with a one-time address form. Done validates the fields. The plain
 * path completes at once, while the form path waits for the form's encode, validate or load-failed
 * events, which are subscribed when the cell is created and removed when the view finishes.
 * Completion stores the card and the save choice in the cart and closes with a result that carries
 * the typed billing address when the form was used; Cancel closes with IsCanceled set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Core.ViewModels.Checkout.Validators;
using Jalnotec.Commerce.Core.ViewModels.SavedPayments;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails
{
    /// <summary>
    /// The card a checkout is paid with, entered for this order. The number goes into the store's
    /// card entry form, which hands back tokens; a store without that form takes the typed number
    /// and security code. The card is written into the parameter's cart, and the screen closes with
    /// whether it is valid and, when the user typed another billing address, that address.
    /// </summary>
    public class CheckoutCreditCardViewModel : ViewModelBase<CheckoutCreditCardParameter, CheckoutCreditCardResult>
    {
        /// <summary>
        /// Passed to the number cell as CharactersLimit, so the field accepts at most this many
        /// characters; the card-entry form cell does not use it.
        /// </summary>
        private const int CardNumberMaxLength = 19;
        /// <summary>
        /// Passed to the security-code cell as its CharactersLimit.
        /// </summary>
        private const int SecurityCodeLength = 3;

        /// <summary>
        /// Never null after Prepare, so later code reads parameter.Cart and
        /// parameter.BillingAdrress without checking the parameter itself.
        /// </summary>
        private CheckoutCreditCardParameter parameter;
        private ListViewGroupViewModel sections;
        private bool shouldClearFocus;

        private DefaultTextCellViewModel cardHolderNameCell;
        /// <summary>
        /// Exactly one input path exists. This cell is set only when the configuration is found;
        /// otherwise cardNumberCell and securityCodeCell are set instead.
        /// </summary>
        private TokenExCellViewModel tokenExCell;
        private DefaultTextCellViewModel cardNumberCell;
        private DefaultTextCellViewModel securityCodeCell;
        /// <summary>
        /// Holds the month and year pickers; CompleteAsync casts their SelectedValue to int when
        /// writing the card.
        /// </summary>
        private CardExpirationCells expiration;
        private DefaultSwitchCellViewModel saveCardSwitchCell;
        private DefaultSwitchCellViewModel useBillingAddressSwitchCell;
        private OneTimeAddressForm billingAddressForm;
        private ListViewButtonViewModel doneButton;

        public CheckoutCreditCardViewModel(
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

        #region Properties

        public ListViewGroupViewModel Sections
        {
            get => this.sections;
            set
            {
                this.sections = value;
                this.RaisePropertyChanged(() => this.Sections);
            }
        }

        /// <summary>
        /// Set true, then false, to make the view drop the keyboard and the focused field.
        /// </summary>
        public bool ShouldClearFocus
        {
            get => this.shouldClearFocus;
            set
            {
                this.shouldClearFocus = value;
                this.RaisePropertyChanged(() => this.ShouldClearFocus);
            }
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameCheckout;

        /// <summary>
        /// With no switch (no billing address in the parameter) this is true, so the address form
        /// is neither shown nor validated, and the result carries no one-time address.
        /// </summary>
        private bool UsesBillingAddress => this.useBillingAddressSwitchCell == null || this.useBillingAddressSwitchCell.IsEnabled;

        #endregion

        #region Life cycle

        public override void Prepare(CheckoutCreditCardParameter parameter)
        {
            base.Prepare(parameter);

            // A null parameter is replaced by an empty one, so Cart is null and the cells start
            // blank.
            this.parameter = parameter ?? new CheckoutCreditCardParameter();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // IsLoading is cleared in finally, so a failed load still leaves the screen usable
            // behind the error popup.
            this.IsLoading = true;
            try
            {
                await this.CreateCellsAsync();
                this.UpdateSections();
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.CreditCard.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
        }

        protected override void Cancel()
        {
            this.navigationService.Close(this, new CheckoutCreditCardResult { IsCanceled = true });
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The handlers are removed only when the view is finishing, so later form events
            // cannot reach a view model that has already closed.
            if (viewFinishing && this.tokenExCell != null)
            {
                this.tokenExCell.TokenExEncodeCallback -= this.TokenExEncoded;
                this.tokenExCell.TokenExValidateCallback -= this.TokenExValidated;
                this.tokenExCell.TokenExLoadFailedCallback -= this.TokenExLoadFailed;
            }

            base.ViewDestroy(viewFinishing);
        }

        #endregion

        #region Cells

        /// <summary>
        /// A card entered before for this checkout fills the holder name and the expiry again; its
        /// number is never shown.
        /// </summary>
        private async Task CreateCellsAsync()
        {
            // Only the holder name and expiry are taken from this card; the number fields always
            // start empty.
            var creditCard = this.parameter.Cart?.PaymentOptions?.CreditCard;

            this.cardHolderNameCell = new DefaultTextCellViewModel
            {
                TestLabel = "CardHolderName",
                Hint = LocalizationConstants.Keyword.Name.Localized(),
                Value = creditCard?.CardHolderName,
                Validator = new EmptyValueValidator(),
                DefaultErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoCardHolderNameRequired, SiteMessageConstants.DefaultValueCreditCardInfoCardHolderNameRequired)
            };

            // Whether this returns configuration decides the input path for the whole screen.
            // Nothing rebuilds the cells if the configuration changes later.
            var tokenExConfiguration = await this.appConfigurationService.GetTokenExConfiguration();
            if (tokenExConfiguration != null)
            {
                this.tokenExCell = new TokenExCellViewModel(tokenExConfiguration, new TokenExStyleDto(), TokenExViewMode.Full)
                {
                    TestLabel = "CardNumber",
                    TokenExUrl = this.appConfigurationService.TokenExIFrameUrl
                };
                // The three handlers drive completion on this path; DoneAsync only starts encoding
                // and returns.
                this.tokenExCell.TokenExEncodeCallback += this.TokenExEncoded;
                this.tokenExCell.TokenExValidateCallback += this.TokenExValidated;
                this.tokenExCell.TokenExLoadFailedCallback += this.TokenExLoadFailed;
            }
            else
            {
                this.cardNumberCell = new DefaultTextCellViewModel
                {
                    TestLabel = "CardNumber",
                    Hint = LocalizationConstants.Keyword.CardNumber.Localized(),
                    KeyboardType = KeyboardType.Numbers,
                    Validator = new CreditCardNumberValidator(),
                    CharactersLimit = CardNumberMaxLength,
                    DefaultErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoCardNumberInvalid, SiteMessageConstants.DefaultValueCreditCardInfoCardNumberInvalid)
                };

                this.securityCodeCell = new DefaultTextCellViewModel
                {
                    TestLabel = "SecurityCode",
                    Hint = "CVV".Localized(),
                    KeyboardType = KeyboardType.Numbers,
                    IsHalfScreen = true,
                    Validator = new SecurityCodeValidator(),
                    CharactersLimit = SecurityCodeLength,
                    DefaultErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoSecurityCodeInvalid, SiteMessageConstants.DefaultValueCreditCardInfoSecurityCodeInvalid)
                };
            }

            // Called with a null card when the cart has none, which leaves the pickers at their
            // defaults.
            this.CreateExpirationCells(creditCard);

            // The save switch exists only when the store allows storing a profile; its starting
            // position mirrors the cart's current StorePaymentProfile.
            if (this.parameter.Cart?.PaymentOptions != null && this.parameter.Cart.PaymentOptions.CanStorePaymentProfile)
            {
                this.saveCardSwitchCell = new DefaultSwitchCellViewModel
                {
                    TestLabel = "SaveCard",
                    Title = LocalizationConstants.Keyword.SaveCardInformation.Localized(),
                    IsEnabled = this.parameter.Cart.PaymentOptions.StorePaymentProfile
                };
            }

            // Without a billing address to offer, the card's address has to be typed.
            this.billingAddressForm = new OneTimeAddressForm(OneTimeAddressType.Billing);
            var billingAddress = this.parameter.BillingAdrress;
            // An address without an Id counts as typed for this order. It pre-fills the form, and
            // the switch below starts off so the form is shown. An address with an Id leaves the
            // form blank and the switch on.
            var hasOneTimeBillingAddress = billingAddress != null && string.IsNullOrEmpty(billingAddress.Id);
            await this.billingAddressForm.LoadAsync(this.websiteService, hasOneTimeBillingAddress ? billingAddress : null);
            if (billingAddress != null)
            {
                this.useBillingAddressSwitchCell = new DefaultSwitchCellViewModel
                {
                    TestLabel = "UseBillingAddress",
                    Title = LocalizationConstants.Keyword.UseBillingAddress.Localized(),
                    IsEnabled = !hasOneTimeBillingAddress
                };
                // Toggling rebuilds every section, so the address form cells appear or disappear;
                // their entered values stay in billingAddressForm.
                this.useBillingAddressSwitchCell.OnSwitchValueChanged += (sender, isEnabled) => this.UpdateSections();
            }

            this.doneButton = new ListViewButtonViewModel
            {
                TestLabel = "Done",
                ButtonText = LocalizationConstants.Keyword.Done.Localized(),
                ButtonCommand = new MvxAsyncCommand(this.DoneAsync)
            };
        }

        /// <summary>
        /// The expiry pickers, preselected from a card entered before.
        /// </summary>
        private void CreateExpirationCells(CreditCardDto creditCard)
        {
            this.expiration = new CardExpirationCells();
            // Both values must be among the pickers' choices. For example, a stored year missing
            // from the Year list leaves both pickers unselected, not just the year.
            if (creditCard != null && this.expiration.Month.AvailableValues.Contains(creditCard.ExpirationMonth) && this.expiration.Year.AvailableValues.Contains(creditCard.ExpirationYear))
            {
                this.expiration.Month.SelectedValue = creditCard.ExpirationMonth;
                this.expiration.Year.SelectedValue = creditCard.ExpirationYear;
            }
        }

        private void UpdateSections()
        {
            // Sections is replaced as a whole on each call rather than edited, so its setter
            // raises the change the view listens for.
            var cardCells = new MvxObservableCollection<object> { this.cardHolderNameCell };
            if (this.tokenExCell != null)
            {
                cardCells.Add(this.tokenExCell);
            }
            else
            {
                cardCells.Add(this.cardNumberCell);
                cardCells.Add(this.securityCodeCell);
            }

            cardCells.Add(this.expiration.Month);
            cardCells.Add(this.expiration.Year);
            if (this.saveCardSwitchCell != null)
            {
                cardCells.Add(this.saveCardSwitchCell);
            }

            var addressCells = new MvxObservableCollection<object>();
            if (this.useBillingAddressSwitchCell != null)
            {
                addressCells.Add(this.useBillingAddressSwitchCell);
            }

            // The form cells are added only while the switch is off.
            if (!this.UsesBillingAddress)
            {
                addressCells.AddRange(this.billingAddressForm.Cells);
            }

            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.CreditCard.Localized(), Cells = cardCells },
                    new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.CreditCardAddress.Localized(), Cells = addressCells },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { this.doneButton } }
                }
            };
        }

        #endregion

        #region Done

        /// <summary>
        /// Marks every field that stops the card from being used and returns whether there is
        /// none.
        /// </summary>
        private bool ValidateForm()
        {
            var isValid = true;

            // Each cell is validated before its result is combined, and &= does not short-circuit,
            // so every invalid field shows its error in one pass.
            this.cardHolderNameCell.ValidateValue();
            isValid &= this.cardHolderNameCell.IsValid;

            // The card-entry form cell is not checked here; its number is checked when TryEncoding
            // runs, and the result arrives through TokenExValidated.
            if (this.cardNumberCell != null)
            {
                this.cardNumberCell.ValidateValue();
                this.securityCodeCell.ValidateValue();
                isValid &= this.cardNumberCell.IsValid && this.securityCodeCell.IsValid;
            }

            // Expiry is validated on both input paths.
            isValid &= this.expiration.Validate();

            if (!this.UsesBillingAddress)
            {
                isValid &= this.billingAddressForm.Validate();
            }

            return isValid;
        }

        /// <summary>
        /// With the card entry form, the card is finished in TokenExEncoded once the form has
        /// turned the number into tokens, or TokenExValidated reports a wrong number.
        /// </summary>
        private async Task DoneAsync()
        {
            // Raising true and then false makes the view drop focus before validation, so the
            // value being typed is part of what gets checked.
            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            if (!this.ValidateForm())
            {
                return;
            }

            if (this.tokenExCell != null)
            {
                // Loading stays on until TokenExEncoded completes or one of the two error handlers
                // turns it off. The earlier error is cleared so a retry starts clean.
                this.IsLoading = true;
                this.tokenExCell.ErrorMessage = null;
                this.tokenExCell.TryEncoding();
                return;
            }

            // The card type is derived from the same trimmed number that is stored, so leading
            // spaces cannot hide the first digit.
            var cardNumber = this.cardNumberCell.Value?.Trim();
            await this.CompleteAsync(cardNumber, this.securityCodeCell.Value?.Trim(), CardTypeOf(cardNumber));
        }

        private void TokenExEncoded(object sender, Tuple<string, string, string> cardData)
        {
            // The tuple is read as number, security code and card type, in that order, matching
            // the CompleteAsync parameters. The callback is posted to the main thread because
            // CompleteAsync changes bound properties and navigates.
            this.InvokeOnMainThread(async () => await this.CompleteAsync(cardData.Item1, cardData.Item2, cardData.Item3));
        }

        private void TokenExValidated(object sender, bool isValid)
        {
            // A valid result needs no action here; completion comes through the encode event.
            if (isValid)
            {
                return;
            }

            this.InvokeOnMainThread(async () =>
            {
                this.IsLoading = false;
                // The error uses the same site message as the plain number field, so both paths
                // read alike.
                this.tokenExCell.ErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoCardNumberInvalid, SiteMessageConstants.DefaultValueCreditCardInfoCardNumberInvalid);
            });
        }

        private void TokenExLoadFailed(object sender, EventArgs e)
        {
            this.InvokeOnMainThread(async () =>
            {
                this.IsLoading = false;
                // A form that fails to load shows a request error on the cell. The user stays on
                // the screen and can cancel.
                this.tokenExCell.ErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NamePCIRequestError, SiteMessageConstants.DefaultValuePCIRequestErrorDefault);
            });
        }

        /// <summary>
        /// Writes the card into the checkout's cart and closes with it. The billing address typed
        /// here goes back as a bill-to without an id.
        /// </summary>
        private async Task CompleteAsync(string cardNumber, string securityCode, string cardType)
        {
            // Cleared first because on the form path it was set in DoneAsync.
            this.IsLoading = false;

            var cart = this.parameter.Cart;
            if (cart != null)
            {
                // Missing payment options are created so the card has somewhere to go. A null cart
                // is skipped, yet the screen still closes reporting a valid card.
                cart.PaymentOptions = cart.PaymentOptions ?? new PaymentOptionsDto();
                cart.PaymentOptions.CreditCard = new CreditCardDto
                {
                    CardType = cardType,
                    CardHolderName = this.cardHolderNameCell.Value?.Trim(),
                    CardNumber = cardNumber,
                    SecurityCode = securityCode,
                    ExpirationMonth = (int)this.expiration.Month.SelectedValue,
                    ExpirationYear = (int)this.expiration.Year.SelectedValue
                };
                // Without the switch, storing is written as false, even if the cart had it set.
                cart.PaymentOptions.StorePaymentProfile = this.saveCardSwitchCell?.IsEnabled ?? false;
            }

            await this.navigationService.Close(this, new CheckoutCreditCardResult
            {
                IsCanceled = false,
                IsCCInfoValid = true,
                OneTimeBillingAddress = this.UsesBillingAddress ? null : this.billingAddressForm.ToAddress() as BillTo
            });
        }

        /// <summary>
        /// The card brand read from the number's first digits, e.g. "4111..." is Visa; null when
        /// it is not recognised.
        /// </summary>
        private static string CardTypeOf(string cardNumber)
        {
            // Null or empty input gives null before any prefix is checked.
            if (string.IsNullOrEmpty(cardNumber))
            {
                return null;
            }

            if (cardNumber.StartsWith("4", StringComparison.Ordinal))
            {
                return "Visa";
            }

            // Checked after "4" and before "5"/"2". A number such as "34..." or "37..." is
            // American Express, since no earlier branch matches it.
            if (cardNumber.StartsWith("34", StringComparison.Ordinal) || cardNumber.StartsWith("37", StringComparison.Ordinal))
            {
                return "American Express";
            }

            // Unlike the other brands, this returns a localization key constant, not a literal
            // name.
            if (cardNumber.StartsWith("5", StringComparison.Ordinal) || cardNumber.StartsWith("2", StringComparison.Ordinal))
            {
                return LocalizationConstants.Keyword.Mastercard;
            }

            if (cardNumber.StartsWith("6", StringComparison.Ordinal))
            {
                return "Discover";
            }

            // Any other leading digit, such as "1" or "3" not followed by 4 or 7, gives null as
            // the card type.
            return null;
        }

        #endregion
    }
}
