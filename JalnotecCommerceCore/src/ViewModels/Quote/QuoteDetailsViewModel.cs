/*
 * Drives the quote details screen with a footer offering submit, delete, decline and accept. The
 * footer flags are recomputed on each UpdateDataSource from the user's role, the quote status and
 * its expiration. Sales persons get submit and delete for editable quotes, while other users get
 * accept or decline as long as the quote has not expired.
 */
using System;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using QuoteStatusDto = Jalnotec.Commerce.API.Models.QuoteStatus;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteDetailsViewModel : BaseQuoteDetailsViewModel
    {
        protected QuoteDetailsFooterViewModel footerViewModel;

        /// <summary>
        /// A null Quote or a null IsEditable gives false.
        /// </summary>
        public override bool CanBeSubmittedOrDeleted => IsSalesPerson && Quote?.IsEditable == true;

        public override bool ShowItemMenuButton => true;

        public QuoteDetailsViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService,
            INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService,
            ILocalStorageService localStorageService, ICartLineService cartLineService, IQuoteService quoteService, 
            IQuoteLineService quoteLineService, ISettingsService settingsService, ILocatorService locatorService,
            INavigationState navigationState, ISessionService sessionService, IAuthenticationService authenticationService, 
            ICartService cartService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService,
                platformService, navigationService, localStorageService, cartLineService, quoteService, quoteLineService, 
                settingsService, locatorService, navigationState, sessionService, authenticationService, cartService)
        {
        }

        public override void CreateViewModelsIfNeeded()
        {
            base.CreateViewModelsIfNeeded();

            CreateFooterViewModelIfNeeded();
        }

        public override void UpdateDataSource(MvxObservableCollection<CellGroupViewModel> list)
        {
            // Evaluated once and shared by both the decline and accept checks below.
            var expirationDateIsGreaterThanCurrentDate = ExpirationDateIsGreaterThanCurrentDate();

            footerViewModel.CanBeSubmittedOrDeleted = CanBeSubmittedOrDeleted;
            // Decline requires a non-sales user, AwaitingApproval status (case-insensitive) and an
            // unexpired quote.
            footerViewModel.CanBeDeclined = !IsSalesPerson && Quote?.Status?.Equals(QuoteStatusDto.AwaitingApproval.ToString(), 
                                                StringComparison.OrdinalIgnoreCase) == true && expirationDateIsGreaterThanCurrentDate;
            // Accept also allows Requested status, matched with default string equality rather
            // than the case-insensitive comparison used for AwaitingApproval.
            footerViewModel.CanBeAccepted = !IsSalesPerson && (Quote?.Status?.Equals(QuoteStatusDto.AwaitingApproval.ToString(), 
                                                StringComparison.OrdinalIgnoreCase) == true || Quote?.Status?.Equals(QuoteStatusDto.Requested.ToString()) == true) 
                                                && expirationDateIsGreaterThanCurrentDate;

            DataSource = new ListViewGroupViewModel
            {
                SectionViewModels = list,
                FooterViewModel = footerViewModel
            };
        }        

        /// <summary>
        /// A missing quote or expiration counts as not expired, and an expiration of today still
        /// counts as valid. For example, if today is the 5th, an expiration on the 5th gives true
        /// and one on the 4th gives false.
        /// </summary>
        private bool ExpirationDateIsGreaterThanCurrentDate()
        {
            if (Quote == null || !Quote.ExpirationDate.HasValue)
            {
                return true;
            }
            return Quote.ExpirationDate.Value.Date >= DateTime.Today.Date;
        }

        void CreateFooterViewModelIfNeeded()
        {
            // Built only once, so its commands stay bound to this instance across refreshes.
            if (footerViewModel != null)
            {
                return;
            }

            footerViewModel = new QuoteDetailsFooterViewModel
            {
                SubmitCommand = new MvxAsyncCommand(SubmitQuote),
                DeleteCommand = new MvxAsyncCommand(DeleteQuote),
                DeclineCommand = new MvxAsyncCommand(DeclineQuote),
                AcceptCommand = new MvxAsyncCommand(AcceptQuote)
            };
        }
    }
}
