/*
 * Turns one saved payment profile into display-ready text and flags for a row in the saved
 * payments list. Prepare stores the profile, copies the holder name and default flag, and then
 * calls ReloadLocalization. ReloadLocalization builds the localized default-card label, the card
 * description and the expiry text from that stored profile. Each property setter raises a change
 * notification so bound views refresh. ReloadLocalization can be run again to rebuild the
 * localized text without calling Prepare, but CardName and IsDefaultCard are only set in Prepare.
 */
namespace Jalnotec.Commerce.Core.ViewModels.SavedPayments
{
    using API.Services.Interfaces;
    using Helpers;
    using Jalnotec.Commerce.API.Models;
    using MvvmCross.Navigation;
    using Services;
    using Services.Constants;
    using Services.Interfaces;

    /// <summary>
    /// The generic argument is the model type that Prepare receives when the row is set up.
    /// </summary>
    public class SavedPaymentsItemViewModel: ViewModelBase<AccountPaymentProfile>
    {
        private AccountPaymentProfile accountPaymentProfile;

        /// <summary>
        /// Backing stores for the bound properties below. Assigning these directly skips
        /// RaisePropertyChanged, so bound views only update when the properties are set.
        /// </summary>
        public string cardName;
        public string cardInformation;
        public string expirationDate;
        public bool isDefaultCard;
        public bool isUseBillingAdress;

        /// <summary>
        /// Set on every ReloadLocalization, including when no profile has been supplied.
        /// </summary>
        public string defaultCardTitle;

        public AccountPaymentProfile AccountPaymentProfile
        {
            get => accountPaymentProfile;
            set
            {
                accountPaymentProfile = value;
                RaisePropertyChanged(() => AccountPaymentProfile);
            }
        }

        public string CardName
        {
            get => cardName;
            set
            {
                cardName = value;
                RaisePropertyChanged(() => CardName);
            }
        }

        public string CardInformation
        {
            get => cardInformation;
            set
            {
                cardInformation = value;
                RaisePropertyChanged(() => CardInformation);
            }
        }

        public string ExpirationDate
        {
            get => expirationDate;
            set
            {
                expirationDate = value;
                RaisePropertyChanged(() => ExpirationDate);
            }
        }

        public bool IsDefaultCard
        {
            get => isDefaultCard;
            set
            {
                isDefaultCard = value;
                RaisePropertyChanged(() => IsDefaultCard);
            }
        }

        public bool IsUseBillingAdress
        {
            get => isUseBillingAdress;
            set
            {
                isUseBillingAdress = value;
                RaisePropertyChanged(() => IsUseBillingAdress);
            }
        }

        public string DefaultCardTitle
        {
            get => defaultCardTitle;
            set
            {
                defaultCardTitle = value;
                RaisePropertyChanged(() => DefaultCardTitle);
            }
        }

        public SavedPaymentsItemViewModel(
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
        { }
        
        /// <summary>
        /// With a null item, CardName, IsDefaultCard, CardInformation and ExpirationDate keep their
        /// previous values, but DefaultCardTitle is still filled in.
        /// </summary>
        public override void Prepare(AccountPaymentProfile item)
        {
            AccountPaymentProfile = item;
            if (AccountPaymentProfile != null)
            {
                CardName = AccountPaymentProfile.CardHolderName;
                IsDefaultCard = AccountPaymentProfile.IsDefault;
            }
            // The profile must already be stored at this point, because ReloadLocalization reads
            // AccountPaymentProfile to build the card and expiry strings.
            ReloadLocalization();
        }

        protected override void ReloadLocalization()
        {
            DefaultCardTitle = LocalizationConstants.Keyword.DefaultCard.Localized();
            if (AccountPaymentProfile != null)
            {
                // For example, a CardType of "Visa", a localized EndingIn of "ending in" and a
                // CardNumberEnding of "1234" give "Visa ending in 1234". A null part concatenates
                // as an empty string.
                CardInformation = AccountPaymentProfile.CardType + " " + LocalizationConstants.Keyword.EndingIn.Localized() + " " + AccountPaymentProfile.CardNumberEnding;
                // The expiration value is appended as the profile supplies it, with no date
                // formatting here.
                ExpirationDate = LocalizationConstants.Keyword.Expires.Localized() + " " + AccountPaymentProfile.ExpirationDate;
            }
        }
    }
}
