/*
 * Shows the account's saved payment profiles one page at a time, and opens the credit card screen
 * to add a card or view a chosen one. Initialize fetches the empty-state site message, loads page
 * 1 and sets the localized titles. LoadSavedPayments fills the list that the paging base holds,
 * and both first loads and LoadMore go through it. ViewAppearing reloads from page 1 only when the
 * shared navigation state holds a true value under the saved-payments reload key, and it then
 * removes the key. Each profile is wrapped in a SavedPaymentsItemViewModel built through the
 * locator service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.SavedPayments
{
    using API.Models.Parameters;
    using API.Services.Interfaces;
    using Helpers;
    using Jalnotec.Commerce.API.Models;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using Services;
    using Services.Constants;
    using Services.Interfaces;
    using ViewModels.Checkout.PaymentDetails;

    public class SavedPaymentsViewModel : PagingViewModelBase<AccountPaymentProfile, SavedPaymentsItemViewModel>
    {
        #region Properties

        /// <summary>
        /// Used to construct one SavedPaymentsItemViewModel for each returned profile.
        /// </summary>
        private readonly ILocatorService locatorService;
        /// <summary>
        /// A shared key/value store read in ViewAppearing to decide whether the list must be
        /// refetched.
        /// </summary>
        private readonly INavigationState navigationState;
        private readonly IPaymentProfileService paymentProfileService;

        /// <summary>
        /// Filled from a site message in Initialize, with a built-in default message passed in as
        /// the fallback.
        /// </summary>
        private string notFoundInfoText;

        private string addCreditCardTitle;

        private MvxCommand<SavedPaymentsItemViewModel> selectSavedPaymentsCommand;
        private MvxCommand addCreditCardCommand;


        /// <summary>
        /// Sent with the screen-view analytics event in ViewAppeared.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameSavedPayments;

        public MvxAsyncCommand<SavedPaymentsItemViewModel> SavedPaymentsAppearingCommand { get; private set; }

        public string NotFoundInfoText
        {
            get => notFoundInfoText;
            set
            {
                notFoundInfoText = value;
                RaisePropertyChanged(() => NotFoundInfoText);
            }
        }

        public string AddCreditCardTitle
        {
            get => addCreditCardTitle;
            set
            {
                addCreditCardTitle = value;
                RaisePropertyChanged(() => AddCreditCardTitle);
            }
        }

        /// <summary>
        /// Both commands are created on first read and the same instance is returned afterward.
        /// </summary>
        public MvxCommand<SavedPaymentsItemViewModel> SelectSavedPaymentsCommand => selectSavedPaymentsCommand ?? (selectSavedPaymentsCommand = new MvxCommand<SavedPaymentsItemViewModel>(SelectSavedPayments));
        public MvxCommand AddCreditCardCommand => addCreditCardCommand ?? (addCreditCardCommand = new MvxCommand(AddCreditCard));

        #endregion


        public SavedPaymentsViewModel(IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ILocatorService locatorService,
            INavigationState navigationState,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            IPaymentProfileService paymentProfileService,
            ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.locatorService = locatorService;
            this.navigationState = navigationState;
            this.paymentProfileService = paymentProfileService;
            SavedPaymentsAppearingCommand = CreateModelAppearingCommand();
        }


        public override async Task Initialize()
        {
            await base.Initialize();
            // Shows the main loading state while the site message is being fetched, before any
            // payments are requested.
            IsLoading = true;
            var notFoundInfo = await websiteService.GetSiteMessage(SiteMessageConstants.NameSavedPaymentsNoResultsMessage,
                    SiteMessageConstants.DefaultSavedPaymentNoResultsMessage)
                .ConfigureAwait(false);

            NotFoundInfoText = notFoundInfo;

            HasOverflowMenu = true;
            NoSearchResultsFound = true;
            await ReloadSavedPayments();
            ReloadLocalization();

            // The offline message appears only when no list exists at all after loading and the
            // device reports being offline.
            if (ModelList == null && IsOffline)
                ShowOfflineMessage = true;
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            // The value is cast to bool, so anything stored under this key must be a bool.
            if (navigationState.TryGetValue(CoreConstants.SavedPaymentsShouldReloadKey, out var reloadValue))
            {
                if ((bool)reloadValue)
                    await ReloadSavedPayments();
                // The key is removed whether or not a reload happened, so the reload runs once for
                // each time the flag is set.
                navigationState.Remove(CoreConstants.SavedPaymentsShouldReloadKey);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        protected override string WebsitePath => "redirectto/MySavedPaymentsPage";

        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        /// <summary>
        /// Loads whatever page CurrentPage holds. This class itself only ever sets CurrentPage,
        /// back to 1, in ReloadSavedPayments.
        /// </summary>
        protected override async Task LoadMore()
        {
            await LoadSavedPayments();
        }

        #region Private Methods

        /// <summary>
        /// Clearing the list and resetting to page 1 makes LoadSavedPayments show the full-screen
        /// loader and rebuild the list from the first page.
        /// </summary>
        private async Task ReloadSavedPayments()
        {
            ModelList?.Clear();
            CurrentPage = 1;
            await LoadSavedPayments();
        }

        private async Task LoadSavedPayments()
        {
            // Page 1 uses the main loading state. Later pages show only the bottom spinner so the
            // rows already loaded stay visible.
            if (CurrentPage == 1)
                IsLoading = true;
            else
                ShowBottomLoadingSpinner = true;

            try
            {
                var queryParameters = new PaymentProfileQueryParameters
                {
                    Page = CurrentPage,
                    PageSize = DefaultPageSize
                };

                AccountPaymentProfileCollection result = await paymentProfileService.GetPaymentProfiles(queryParameters);
                // A null response or a null profile list counts as a failure. An empty list is
                // passed on as a normal result.
                if (result?.AccountPaymentProfiles != null)
                {
                    // The converted rows and the server's pagination data are handed to the paging
                    // base together.
                    UpdateModelList(await ConvertToViewModels(result.AccountPaymentProfiles), result.Pagination);
                }
                else
                {
                    DisplayDataErrorPopup();
                    // The offline message is limited to the first page, so a failed later page
                    // only shows the error popup.
                    if (CurrentPage == 1 && IsOffline)
                        ShowOfflineMessage = true;
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged to tracking and shown as the same data error popup, then
                // the finally block clears the loading states.
                trackingService.TrackException(exception);
                DisplayDataErrorPopup();
            }
            finally
            {
                // Runs on success, failure and exception alike, so no spinner is left showing.
                ClearLoadingSpinners();
                IsLoading = false;
            }
        }

        /// <summary>
        /// Keeps the profiles in their source order and drops any profile whose row could not be
        /// built, so the result can be shorter than the input.
        /// </summary>
        private async Task<List<SavedPaymentsItemViewModel>> ConvertToViewModels(IList<AccountPaymentProfile> dataSource)
        {
            var viewModels = new List<SavedPaymentsItemViewModel>();
            foreach (var item in dataSource)
            {
                var result = await ConvertToViewModel(item);
                if (result != null)
                    viewModels.Add(result);
            }

            return viewModels;
        }

        private async Task<SavedPaymentsItemViewModel> ConvertToViewModel(AccountPaymentProfile item)
        {
            var viewModel = locatorService.Construct<SavedPaymentsItemViewModel>();
            // Prepare is skipped when construction returns null, and that null is then filtered
            // out by ConvertToViewModels.
            viewModel?.Prepare(item);

            return viewModel;
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var menu = base.GetOverflowToolMenu();

            // Replaces any items the base menu had with a single "view on website" entry.
            menu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = () => ViewOnWebsite()
                }
            };

            return menu;
        }


        private async void AddCreditCard()
        {
            // With no profile, no billing address and the Number view mode, the credit card screen
            // opens for entering a new card.
            CreditCardParameter parameter = new CreditCardParameter
            {
                PaymentProfile = null,
                BillingAdrress = null,
                TokenExViewMode = TokenExViewMode.Number
            };

            // The returned CreditCardResult is ignored here. The list refreshes only through the
            // reload flag checked in ViewAppearing.
            await navigationService.Navigate<CreditCardViewModel, CreditCardParameter, CreditCardResult>(parameter);
        }
        
        private async void SelectSavedPayments(SavedPaymentsItemViewModel itemViewModel)
        {
            // Passes the tapped row's profile. TokenExViewMode is left at its default value.
            CreditCardParameter parameter = new CreditCardParameter
            {
                PaymentProfile = itemViewModel.AccountPaymentProfile,
                BillingAdrress = null
            };

            await navigationService.Navigate<CreditCardViewModel, CreditCardParameter, CreditCardResult>(parameter);
        }


        #endregion

        /// <summary>
        /// NotFoundInfoText is not rebuilt here, because it comes from the site message loaded in
        /// Initialize.
        /// </summary>
        protected override void ReloadLocalization()
        {
            Title = LocalizationConstants.Keyword.MySavedPayments.Localized();
            AddCreditCardTitle = LocalizationConstants.Keyword.AddCreditCard.Localized();
        }
    }
}
