/*
 * Quote details screen for a quote that the customer can accept or decline. The overflow menu is
 * replaced with View on Website, Decline and Accept entries, and a footer is added whose delete
 * slot declines the quote. CreateViewModelsIfNeeded builds that footer once. UpdateDataSource then
 * copies the current CanBeSubmittedOrDeleted into it and wraps the section list together with the
 * footer. Actions are allowed only for a user who is not a salesperson, on a quote whose status is
 * Proposed.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteDetailsProposedViewModel : BaseQuoteDetailsViewModel
    {
        /// <summary>
        /// Created once and reused on every data-source update. UpdateDataSource dereferences it,
        /// so CreateViewModelsIfNeeded must run first.
        /// </summary>
        protected QuoteDetailsFooterViewModel footerViewModel;
        private MvxAsyncCommand acceptQuoteCommand;

        public MvxAsyncCommand AcceptQuoteCommand
        {
            get
            {
                // Created on first access and then reused.
                acceptQuoteCommand = acceptQuoteCommand ?? new MvxAsyncCommand(AcceptQuote);
                return acceptQuoteCommand;
            }
        }

        private string acceptQuoteTitle;

        public string AcceptQuoteTitle
        {
            get { return acceptQuoteTitle; }
            set
            {
                acceptQuoteTitle = value; RaisePropertyChanged(() => AcceptQuoteTitle);
            }
        }

        /// <summary>
        /// The item menu button follows the same rule as the submit and delete actions.
        /// </summary>
        public override bool ShowItemMenuButton => CanBeSubmittedOrDeleted;
        public override bool CanBeSubmittedOrDeleted
        {
            get
            {
                // A null IsSalesPerson counts as not a salesperson. For example, status "proposed"
                // for a customer gives true, the same status for a salesperson gives false, and an
                // empty status gives false.
                if (IsSalesPerson != true && string.IsNullOrEmpty(Quote?.Status) == false)
                {
                    // The comparison ignores case, so "PROPOSED" and "Proposed" both match.
                    return Quote.Status.Equals(QuoteStatus.Proposed.ToString(), System.StringComparison.OrdinalIgnoreCase);
                }
                return false;
            }
        }

        public QuoteDetailsProposedViewModel(
                    IWebsiteService websiteService,
                    IAppConfigurationService appConfigurationService,
                    ITrackingService trackingService,
                    IClientService clientService,
                    IDeviceService deviceService,
                    INetworkService networkService,
                    IPlatformService platformService,
                    IMvxNavigationService navigationService,
                    ILocalStorageService localStorageService,
                    ICartLineService cartLineService,
                    IQuoteService quoteService,
                    IQuoteLineService quoteLineService,
                    ISettingsService settingsService,
                    ILocatorService locatorService,
                    INavigationState navigationState,
                    ISessionService sessionService,
                    IAuthenticationService authenticationService,
                    ICartService cartService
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
            localStorageService,
            cartLineService,
            quoteService,
            quoteLineService,
            settingsService,
            locatorService,
            navigationState,
            sessionService,
            authenticationService,
            cartService
            )
        {
        }

        public override void CreateViewModelsIfNeeded()
        {
            base.CreateViewModelsIfNeeded();
            // The base view models are created before the footer.
            CreateFooterViewModelIfNeeded();
        }

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();
            AcceptQuoteTitle = LocalizationConstants.Keyword.AcceptSalesQuote.Localized();
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            // The base menu's Items are replaced entirely by these three entries, in this order.
            IToolMenu menu = base.GetOverflowToolMenu();
            menu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem()
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = ViewOnWebsite
                },
                new ToolMenuItem()
                {
                    Title = LocalizationConstants.Keyword.DeclineSalesQuote.Localized(),
                    Action = () => DeclineQuote()
                },
                new ToolMenuItem()
                {
                    Title = LocalizationConstants.Keyword.AcceptSalesQuote.Localized(),
                    Action = () => AcceptQuote()
                }
            };
            return menu;
        }

        public override void UpdateDataSource(MvxObservableCollection<CellGroupViewModel> list)
        {
            // The flag is copied on every update so the footer follows the current quote status;
            // this raises the footer's own change notifications.
            footerViewModel.CanBeSubmittedOrDeleted = CanBeSubmittedOrDeleted;
            DataSource = new ListViewGroupViewModel
            {
                SectionViewModels = list,
                FooterViewModel = footerViewModel
            };
        }

        private void CreateFooterViewModelIfNeeded()
        {
            // The guard keeps a single footer instance, so repeated calls do nothing.
            if (footerViewModel != null) { return; }

            // Only the delete slot is filled, and it runs DeclineQuote. With SubmitCommand,
            // DeclineCommand and AcceptCommand left null, CanBeSubmitCommand, CanBeDeclined and
            // CanBeAccepted all read false.
            footerViewModel = new QuoteDetailsFooterViewModel
            {
                DeleteCommand = new MvxAsyncCommand(async () => await DeclineQuote()),
                DeleteTitle = LocalizationConstants.Keyword.DeclineSalesQuote.Localized()
            };
        }
    }
}
