/*
 * Runs the add-or-edit screen for a saved credit card. Initialize takes the card and billing
 * address from the navigation parameter, or the billing address from the session. It then builds
 * every cell once in CreateCells, and UpdateSections arranges them into three groups; toggling the
 * billing-address switch re-runs UpdateSections. Save checks the form and the network. A new
 * card's number then goes through the card entry cell, whose callbacks finish the save, or is
 * taken straight from the typed field. SavePaymentProfile and Delete call the payment profile
 * service, set the reload flags and close the screen with a CreditCardResult.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.SavedPayments
{
    using API.Models;
    using API.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using Services;
    using Services.Constants;
    using Services.Interfaces;
    using ViewModels.Checkout.PaymentDetails;
    using ViewModels.Checkout.Validators;

    /// <summary>
    /// Form to add a saved card or edit one. A new card's number is typed into the store's card
    /// entry form, which hands back a token; a store without that form takes the typed number.
    /// An existing card keeps its number, so only the holder, expiry, address and default flag
    /// change. Closing returns a CreditCardResult.
    /// </summary>
    public class CreditCardViewModel : ViewModelBase<CreditCardParameter, CreditCardResult>
    {
        /// <summary>
        /// Caps the typed card number at 19 characters, the length of the longest card numbers. It
        /// is used only when no card entry form is configured.
        /// </summary>
        private const int CardNumberMaxLength = 19;

        private readonly IPaymentProfileService paymentProfileService;
        private readonly ISessionService sessionService;
        private readonly INavigationState navigationState;

        /// <summary>
        /// Kept from Prepare and replaced with an empty parameter in Initialize if none was passed.
        /// Later code therefore reads its flags without null checks.
        /// </summary>
        private CreditCardParameter parameter;
        /// <summary>
        /// The card being edited, or null when adding one. IsNewCard and much of the cell setup
        /// branch on this value.
        /// </summary>
        private AccountPaymentProfile paymentProfile;
        /// <summary>
        /// The customer's billing address, taken from the parameter or the session. When it stays
        /// null, no billing-address switch is created and the typed address fields are always
        /// shown.
        /// </summary>
        private BillTo billingAddress;
        private ListViewGroupViewModel sections;
        private bool shouldClearFocus;

        private DefaultTextCellViewModel cardHolderNameCell;
        /// <summary>
        /// Set only for a new card when a card entry configuration exists. Otherwise cardNumberCell
        /// holds the number, so exactly one of the two is shown in the card group.
        /// </summary>
        private TokenExCellViewModel tokenExCell;
        private DefaultTextCellViewModel cardNumberCell;
        private CardExpirationCells expiration;
        private DefaultSwitchCellViewModel defaultCardSwitchCell;
        /// <summary>
        /// Null unless a new card is added and the parameter asks for the option. A null switch
        /// counts as "save" in SavePaymentProfile.
        /// </summary>
        private DefaultSwitchCellViewModel saveCardSwitchCell;
        /// <summary>
        /// Null when there is no billing address. UsesBillingAddress then reads false, so the typed
        /// address is used and validated.
        /// </summary>
        private DefaultSwitchCellViewModel useBillingAddressSwitchCell;
        private DefaultTextCellViewModel address1Cell;
        private DefaultTextCellViewModel address2Cell;
        private DefaultTextCellViewModel cityCell;
        private DefaultTextCellViewModel stateCell;
        private DefaultTextCellViewModel postalCodeCell;
        private DefaultTextCellViewModel countryCell;
        private ListViewButtonViewModel saveButton;
        private ListViewButtonViewModel deleteButton;

        public CreditCardViewModel(
            IPaymentProfileService paymentProfileService,
            ISessionService sessionService,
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
            this.paymentProfileService = paymentProfileService;
            this.sessionService = sessionService;
            this.navigationState = navigationState;
        }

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

        /// <summary>
        /// Decided once paymentProfile is set in Initialize. Cells, title, validation and the
        /// service call all branch on it.
        /// </summary>
        private bool IsNewCard => this.paymentProfile == null;

        protected override string ScreenName => AnalyticsConstants.ScreenNameCreditCard;

        public override void Prepare(CreditCardParameter parameter)
        {
            base.Prepare(parameter);

            this.parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Opened without a parameter, the screen adds a new card.
            this.parameter = this.parameter ?? new CreditCardParameter();
            // A new card has no profile here. All later uses of paymentProfile on the new-card
            // path go through null-conditional access.
            this.paymentProfile = this.parameter.PaymentProfile;
            this.billingAddress = this.parameter.BillingAdrress;

            try
            {
                this.IsLoading = true;

                // The cached session is preferred and is fetched only if missing. A session
                // without BillTo leaves the address null, which hides the switch.
                if (this.billingAddress == null)
                {
                    var session = this.sessionService.CurrentSession ?? await this.sessionService.GetCurrentSession();
                    this.billingAddress = session?.BillTo;
                }

                // The cells must exist before UpdateSections, which places them into groups
                // without null checks for the card and expiry cells.
                await this.CreateCells();
                this.UpdateSections();
            }
            catch (Exception exception)
            {
                // Any failure in the session fetch or cell creation is tracked and shown as a
                // popup. The screen may then have no sections.
                this.trackingService.TrackException(exception);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = this.IsNewCard ? LocalizationConstants.Keyword.AddCreditCard.Localized() : LocalizationConstants.Keyword.EditCreditCard.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
        }

        protected override void Cancel()
        {
            base.Cancel();

            // The result returns the unchanged original profile (null for a new card), so the
            // caller can tell cancellation from a save.
            this.navigationService.Close(this, new CreditCardResult { IsCanceled = true, PaymentProfile = this.paymentProfile });
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The card entry callbacks are detached only when the view is really finishing. A view
            // that is merely recreated keeps receiving them.
            if (viewFinishing && this.tokenExCell != null)
            {
                this.tokenExCell.TokenExEncodeCallback -= this.TokenExEncoded;
                this.tokenExCell.TokenExValidateCallback -= this.TokenExValidated;
                this.tokenExCell.TokenExLoadFailedCallback -= this.TokenExLoadFailed;
            }

            base.ViewDestroy(viewFinishing);
        }

        private async Task CreateCells()
        {
            // The holder name is required for both new and existing cards. Its error text comes
            // from the site messages, with a built-in fallback.
            this.cardHolderNameCell = new DefaultTextCellViewModel
            {
                TestLabel = "CardHolderName",
                Hint = LocalizationConstants.Keyword.Name.Localized(),
                Value = this.paymentProfile?.CardHolderName,
                Validator = new EmptyValueValidator(),
                DefaultErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoCardHolderNameRequired, SiteMessageConstants.DefaultValueCreditCardInfoCardHolderNameRequired)
            };

            if (this.IsNewCard)
            {
                // The store's card entry form is used when the store offers one; it turns the
                // number into a token before anything is saved.
                var tokenExConfiguration = await this.appConfigurationService.GetTokenExConfiguration();
                if (tokenExConfiguration != null)
                {
                    // The card entry cell reports back through three events. They are hooked here
                    // and removed in ViewDestroy.
                    this.tokenExCell = new TokenExCellViewModel(tokenExConfiguration, new TokenExStyleDto(), this.parameter.TokenExViewMode)
                    {
                        TestLabel = "CardNumber",
                        TokenExUrl = this.appConfigurationService.TokenExIFrameUrl
                    };
                    this.tokenExCell.TokenExEncodeCallback += this.TokenExEncoded;
                    this.tokenExCell.TokenExValidateCallback += this.TokenExValidated;
                    this.tokenExCell.TokenExLoadFailedCallback += this.TokenExLoadFailed;
                }
                else
                {
                    // Without a card entry form, the raw number is typed, checked by the card
                    // number validator and sent as typed, after trimming, in SavePaymentProfile.
                    this.cardNumberCell = new DefaultTextCellViewModel
                    {
                        TestLabel = "CardNumber",
                        Hint = LocalizationConstants.Keyword.CardNumber.Localized(),
                        KeyboardType = KeyboardType.Numbers,
                        Validator = new CreditCardNumberValidator(),
                        CharactersLimit = CardNumberMaxLength,
                        DefaultErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoCardNumberInvalid, SiteMessageConstants.DefaultValueCreditCardInfoCardNumberInvalid)
                    };
                }
            }
            else
            {
                // An existing card cannot change its number, so this read-only cell only describes
                // it. For example, card type "Visa" and ending "1234" show as "Visa", the
                // localized "ending in", then "1234". The cell has no validator, and ValidateForm
                // skips it.
                this.cardNumberCell = new DefaultTextCellViewModel
                {
                    TestLabel = "CardNumber",
                    Hint = LocalizationConstants.Keyword.CardNumber.Localized(),
                    Value = this.paymentProfile.CardType + " " + LocalizationConstants.Keyword.EndingIn.Localized() + " " + this.paymentProfile.CardNumberEnding,
                    IsEditable = false
                };
            }

            this.CreateExpirationCells();

            this.defaultCardSwitchCell = new DefaultSwitchCellViewModel
            {
                TestLabel = "DefaultCard",
                Title = LocalizationConstants.Keyword.UseAsDefaultCard.Localized(),
                IsEnabled = this.paymentProfile?.IsDefault ?? false
            };

            // The "save card information" switch appears only while adding a card and when the
            // caller asks for it. It starts on.
            if (this.IsNewCard && this.parameter.ShowSaveCartInformationOption)
            {
                this.saveCardSwitchCell = new DefaultSwitchCellViewModel
                {
                    TestLabel = "SaveCard",
                    Title = LocalizationConstants.Keyword.SaveCardInformation.Localized(),
                    IsEnabled = true
                };
            }

            this.CreateAddressCells();

            this.saveButton = new ListViewButtonViewModel
            {
                TestLabel = "Save",
                ButtonText = LocalizationConstants.Keyword.Save.Localized(),
                ButtonCommand = new MvxAsyncCommand(this.Save)
            };

            // Only an existing card can be deleted, so a new card's form has just the save button.
            if (!this.IsNewCard)
            {
                this.deleteButton = new ListViewButtonViewModel
                {
                    TestLabel = "Delete",
                    ButtonText = LocalizationConstants.Keyword.DeleteCard.Localized(),
                    ButtonCommand = new MvxAsyncCommand(this.Delete)
                };
            }
        }

        /// <summary>
        /// The expiry pickers, preselected from the card's "MM/YYYY" expiry.
        /// </summary>
        private void CreateExpirationCells()
        {
            int? selectedMonth = null;
            int? selectedYear = null;
            // Expects "MM/YYYY". For example, "07/2027" splits into month 7 and year 2027. A
            // missing or malformed date leaves both pickers unselected.
            var expirationParts = this.paymentProfile?.ExpirationDate?.Split('/');
            if (expirationParts?.Length == 2
                && int.TryParse(expirationParts[0], out var month)
                && int.TryParse(expirationParts[1], out var year))
            {
                selectedMonth = month;
                selectedYear = year;
            }

            this.expiration = new CardExpirationCells(selectedYear);
            // The month is preselected only when the picker offers it, so an out-of-range stored
            // month is ignored rather than forced. The year is set unchecked.
            if (selectedMonth.HasValue && this.expiration.Month.AvailableValues.Contains(selectedMonth.Value))
            {
                this.expiration.Month.SelectedValue = selectedMonth.Value;
            }

            if (selectedYear.HasValue)
            {
                this.expiration.Year.SelectedValue = selectedYear.Value;
            }
        }

        /// <summary>
        /// The card's address is the customer's billing address unless the user switches that
        /// off and types another. A card saved with an address of its own starts with the switch
        /// off.
        /// </summary>
        private void CreateAddressCells()
        {
            // Any saved Address1 counts as an address of the card's own. An empty or null one
            // means the card follows the billing address.
            var hasOwnAddress = !string.IsNullOrEmpty(this.paymentProfile?.Address1);

            if (this.billingAddress != null)
            {
                this.useBillingAddressSwitchCell = new DefaultSwitchCellViewModel
                {
                    TestLabel = "UseBillingAddress",
                    Title = LocalizationConstants.Keyword.UseBillingAddress.Localized(),
                    IsEnabled = !hasOwnAddress
                };
                // Flipping the switch rebuilds the sections, showing or hiding the six typed
                // address fields.
                this.useBillingAddressSwitchCell.OnSwitchValueChanged += (sender, isEnabled) => this.UpdateSections();
            }

            // Address 1, city and postal code get an error text and become required. Address 2,
            // state and country pass null and stay optional, which matches the three fields
            // ValidateForm checks.
            this.address1Cell = this.CreateAddressCell("Address1", LocalizationConstants.Keyword.AddressOne, this.paymentProfile?.Address1, SiteMessageConstants.DefaultValueAddressAddressOneRequired);
            this.address2Cell = this.CreateAddressCell("Address2", LocalizationConstants.Keyword.AddressTwo, this.paymentProfile?.Address2, null);
            this.cityCell = this.CreateAddressCell("City", LocalizationConstants.Keyword.City, this.paymentProfile?.City, SiteMessageConstants.DefaultValueAddressCityRequired);
            this.stateCell = this.CreateAddressCell("State", LocalizationConstants.Keyword.State, this.paymentProfile?.State, null);
            this.postalCodeCell = this.CreateAddressCell("PostalCode", LocalizationConstants.Keyword.PostalCode, this.paymentProfile?.PostalCode, SiteMessageConstants.DefaultValueAddressZipRequired);
            this.countryCell = this.CreateAddressCell("Country", LocalizationConstants.Keyword.Country, this.paymentProfile?.Country, null);
        }

        /// <summary>
        /// A required field gets the empty-value check and its error text. The check is attached
        /// after the value, so the form opens without error marks; they appear once the user
        /// edits the field or saves.
        /// </summary>
        private DefaultTextCellViewModel CreateAddressCell(string testLabel, string hint, string value, string requiredErrorMessage)
        {
            var cell = new DefaultTextCellViewModel
            {
                TestLabel = testLabel,
                Hint = hint.Localized(),
                Value = value
            };

            // A null message means the field is optional, so no validator is attached and
            // ValidateValue has nothing to reject.
            if (requiredErrorMessage != null)
            {
                cell.Validator = new EmptyValueValidator();
                cell.DefaultErrorMessage = requiredErrorMessage.Localized();
            }

            return cell;
        }

        /// <summary>
        /// Reads false when no switch exists, so a customer without a billing address must always
        /// type one.
        /// </summary>
        private bool UsesBillingAddress => this.useBillingAddressSwitchCell?.IsEnabled == true;

        private void UpdateSections()
        {
            // The whole group structure is rebuilt and reassigned on every call, not patched. The
            // view picks up the change through the Sections notification.
            var cardCells = new MvxObservableCollection<object> { this.cardHolderNameCell };
            // Whichever card number cell exists is shown. The card entry cell wins when both could
            // be set, though CreateCells only ever creates one of them.
            cardCells.Add((object)this.tokenExCell ?? this.cardNumberCell);
            cardCells.Add(this.expiration.Month);
            cardCells.Add(this.expiration.Year);
            cardCells.Add(this.defaultCardSwitchCell);
            if (this.saveCardSwitchCell != null)
            {
                cardCells.Add(this.saveCardSwitchCell);
            }

            var addressCells = new MvxObservableCollection<object>();
            if (this.useBillingAddressSwitchCell != null)
            {
                addressCells.Add(this.useBillingAddressSwitchCell);
            }

            // With the switch on, the address group holds only the switch. With it off, or absent,
            // all six typed fields follow.
            if (!this.UsesBillingAddress)
            {
                addressCells.Add(this.address1Cell);
                addressCells.Add(this.address2Cell);
                addressCells.Add(this.cityCell);
                addressCells.Add(this.stateCell);
                addressCells.Add(this.postalCodeCell);
                addressCells.Add(this.countryCell);
            }

            var buttonCells = new MvxObservableCollection<object> { this.saveButton };
            if (this.deleteButton != null)
            {
                buttonCells.Add(this.deleteButton);
            }

            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.CreditCard.Localized(), Cells = cardCells },
                    new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.CreditCardAddress.Localized(), Cells = addressCells },
                    new CellGroupViewModel { Cells = buttonCells }
                }
            };
        }

        /// <summary>
        /// Marks every field that stops the card from being saved and returns whether there is
        /// none.
        /// </summary>
        private bool ValidateForm()
        {
            // &= evaluates every check without stopping at the first failure, so each invalid
            // field is marked in one pass.
            var isValid = true;

            this.cardHolderNameCell.ValidateValue();
            isValid &= this.cardHolderNameCell.IsValid;

            // Only the typed number of a new card is checked here. The card entry cell reports its
            // own validity through TokenExValidated, and an existing card's number is read-only.
            if (this.cardNumberCell != null && this.IsNewCard)
            {
                this.cardNumberCell.ValidateValue();
                isValid &= this.cardNumberCell.IsValid;
            }

            isValid &= this.expiration.Validate();

            // Typed address fields are checked only when they are in use. Hidden fields cannot
            // block a save that takes the billing address.
            if (!this.UsesBillingAddress)
            {
                foreach (var cell in new[] { this.address1Cell, this.cityCell, this.postalCodeCell })
                {
                    cell.ValidateValue();
                    isValid &= cell.IsValid;
                }
            }

            return isValid;
        }

        private async Task Save()
        {
            // The pulse of true then false lets the view drop focus. The last typed value is then
            // committed before validation reads it.
            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            if (!this.ValidateForm())
            {
                return;
            }

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // The save finishes later on the callback. IsLoading stays true until TokenExEncoded
            // completes, or until an invalid-number or load failure callback clears it.
            if (this.tokenExCell != null)
            {
                // The card entry form answers through TokenExEncoded, or TokenExValidated when
                // the number is not valid.
                this.IsLoading = true;
                this.tokenExCell.ErrorMessage = null;
                this.tokenExCell.TryEncoding();
                return;
            }

            // An existing card sends no number, so the service is asked to update only the other
            // fields. Its number and ending are kept from the original profile.
            await this.SavePaymentProfile(this.IsNewCard ? this.cardNumberCell.Value?.Trim() : null, null);
        }

        private void TokenExEncoded(object sender, Tuple<string, string, string> cardData)
        {
            // Item1 is saved as the card number and Item3 as the card type. The save runs on the
            // main thread because the callback may arrive from the card entry form's thread.
            this.InvokeOnMainThread(async () => await this.SavePaymentProfile(cardData.Item1, cardData.Item3));
        }

        private void TokenExValidated(object sender, bool isValid)
        {
            // A valid result does nothing here, because TokenExEncoded is expected to carry the
            // save forward. Only an invalid number stops the loading state and shows the error.
            if (isValid)
            {
                return;
            }

            this.InvokeOnMainThread(async () =>
            {
                this.IsLoading = false;
                this.tokenExCell.ErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCreditCardInfoCardNumberInvalid, SiteMessageConstants.DefaultValueCreditCardInfoCardNumberInvalid);
            });
        }

        private void TokenExLoadFailed(object sender, EventArgs e)
        {
            this.InvokeOnMainThread(async () =>
            {
                // A form that failed to load cannot produce a token. Loading is cleared so the
                // user can retry, and the error shows on the cell.
                this.IsLoading = false;
                this.tokenExCell.ErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NamePCIRequestError, LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer);
            });
        }

        /// <summary>
        /// A new card is added, unless the user chose not to keep it, in which case it is only
        /// handed back; an existing card is updated. The saved payments lists reload when next
        /// shown.
        /// </summary>
        private async Task SavePaymentProfile(string cardNumber, string cardType)
        {
            var profile = this.BuildPaymentProfile(cardNumber, cardType);
            // Saving is skipped only for a new card whose save switch exists and is off. For
            // example, a checkout one-time card with the switch off is handed back without a
            // service call.
            var shouldSave = !this.IsNewCard || this.saveCardSwitchCell == null || this.saveCardSwitchCell.IsEnabled;

            // When nothing is saved, the locally built profile, including the typed number or
            // token, becomes the result unchanged.
            AccountPaymentProfile savedProfile = profile;
            this.IsLoading = true;
            this.platformService.DisplayLoadingIndicator();
            try
            {
                if (shouldSave)
                {
                    savedProfile = this.IsNewCard
                        ? await this.paymentProfileService.AddPaymentProfile(profile)
                        : await this.paymentProfileService.UpdatePaymentProfile(profile);
                }
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                // A thrown exception and a null result from the service both end as null. Both
                // count as failure for the tracking event and the alert below.
                savedProfile = null;
            }
            finally
            {
                this.platformService.RemoveLoadingIndicator();
                this.IsLoading = false;
            }

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSavePaymentInfo, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertySuccessful, savedProfile != null));

            // On failure the screen stays open with the user's input intact, so Save can be
            // pressed again.
            if (savedProfile == null)
            {
                this.DisplayErrorCommunicatingWithServer();
                return;
            }

            // Only a stored change marks the saved payments and checkout payment lists for reload.
            // A card handed back unsaved leaves them as they are.
            if (shouldSave)
            {
                this.PaymentsShouldReload();
            }

            // The typed address is also returned as a one-time billing address whenever the
            // billing address is not used, whether or not the card was saved.
            await this.navigationService.Close(this, new CreditCardResult
            {
                IsCCInfoValid = true,
                PaymentProfile = savedProfile,
                OneTimeBillingAddress = this.UsesBillingAddress ? null : this.BuildOneTimeBillingAddress()
            });
        }

        private AccountPaymentProfile BuildPaymentProfile(string cardNumber, string cardType)
        {
            // The pickers' selections are cast straight to int, so this relies on ValidateForm's
            // expiry check having passed.
            var month = (int)this.expiration.Month.SelectedValue;
            var year = (int)this.expiration.Year.SelectedValue;

            // Id, Description and CardNumberEnding are copied from the edited card and stay null
            // for a new one. The expiry is written as a two-digit month and the year in invariant
            // culture, so month 7 and year 2027 give "07/2027", the form CreateExpirationCells
            // parses back.
            var profile = new AccountPaymentProfile
            {
                Id = this.paymentProfile?.Id,
                Description = this.paymentProfile?.Description,
                CardHolderName = this.cardHolderNameCell.Value?.Trim(),
                CardNumber = cardNumber,
                CardType = cardType ?? this.paymentProfile?.CardType,
                CardNumberEnding = this.paymentProfile?.CardNumberEnding,
                ExpirationDate = month.ToString("00", CultureInfo.InvariantCulture) + "/" + year.ToString(CultureInfo.InvariantCulture),
                IsDefault = this.defaultCardSwitchCell.IsEnabled
            };

            // With the switch on, the billing address is copied field by field. State and country
            // prefer the abbreviation and fall back to the name, for example a state with no
            // abbreviation is sent by its name.
            if (this.UsesBillingAddress)
            {
                profile.Address1 = this.billingAddress.Address1;
                profile.Address2 = this.billingAddress.Address2;
                profile.City = this.billingAddress.City;
                profile.State = this.billingAddress.State?.Abbreviation ?? this.billingAddress.State?.Name;
                profile.PostalCode = this.billingAddress.PostalCode;
                profile.Country = this.billingAddress.Country?.Abbreviation ?? this.billingAddress.Country?.Name;
            }
            else
            {
                profile.Address1 = this.address1Cell.Value?.Trim();
                profile.Address2 = this.address2Cell.Value?.Trim();
                profile.City = this.cityCell.Value?.Trim();
                profile.State = this.stateCell.Value?.Trim();
                profile.PostalCode = this.postalCodeCell.Value?.Trim();
                profile.Country = this.countryCell.Value?.Trim();
            }

            return profile;
        }

        private BillTo BuildOneTimeBillingAddress()
        {
            // The holder's full name goes into FirstName. A blank state or country becomes null
            // rather than an empty object, otherwise the trimmed text is sent as the abbreviation.
            return new BillTo
            {
                FirstName = this.cardHolderNameCell.Value?.Trim(),
                Address1 = this.address1Cell.Value?.Trim(),
                Address2 = this.address2Cell.Value?.Trim(),
                City = this.cityCell.Value?.Trim(),
                State = string.IsNullOrWhiteSpace(this.stateCell.Value) ? null : new State { Abbreviation = this.stateCell.Value.Trim() },
                PostalCode = this.postalCodeCell.Value?.Trim(),
                Country = string.IsNullOrWhiteSpace(this.countryCell.Value) ? null : new Country { Abbreviation = this.countryCell.Value.Trim() }
            };
        }

        private async Task Delete()
        {
            var answer = await this.platformService.DisplayAlertAsync(LocalizationConstants.Keyword.DeleteCreditCard.Localized(), string.Empty, LocalizationConstants.Keyword.Delete.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            // Any answer other than the confirm action, including cancel, leaves the card
            // untouched.
            if (answer != AlertAction.Ok)
            {
                return;
            }

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            var isDeleted = false;
            this.IsLoading = true;
            this.platformService.DisplayLoadingIndicator();
            try
            {
                // Only reached for an existing card, since the delete button is created only then.
                // A thrown exception leaves isDeleted false.
                isDeleted = await this.paymentProfileService.DeletePaymentProfile(this.paymentProfile.Id);
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
            }
            finally
            {
                this.platformService.RemoveLoadingIndicator();
                this.IsLoading = false;
            }

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventDeletePaymentInfo, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertySuccessful, isDeleted));

            // A failed delete keeps the screen open and shows the server error alert, the same as
            // a failed save.
            if (!isDeleted)
            {
                this.DisplayErrorCommunicatingWithServer();
                return;
            }

            this.PaymentsShouldReload();
            await this.navigationService.Close(this, new CreditCardResult { IsDeleted = true, PaymentProfile = this.paymentProfile });
        }

        private void DisplayErrorCommunicatingWithServer()
        {
            this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
        }

        /// <summary>
        /// Sets both reload flags in the shared navigation state, for the saved payments list and
        /// the checkout payment list, so each refreshes when next shown.
        /// </summary>
        private void PaymentsShouldReload()
        {
            this.navigationState.Set(CoreConstants.SavedPaymentsShouldReloadKey, true);
            this.navigationState.Set(CoreConstants.CheckoutPaymentsShouldReloadKey, true);
        }
    }
}
