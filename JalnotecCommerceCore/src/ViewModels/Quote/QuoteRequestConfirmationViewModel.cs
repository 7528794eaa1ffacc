/*
 * Shows the confirmation screen after a quote request is sent. It reuses the base quote-details
 * screen but wraps the section list in a header and a footer. The header states the requested
 * quote number. The footer offers two follow-ups: open the quote list on the account tab, or go
 * back to the shop tab, with an extra close of this screen on iOS. UpdateDataSource writes to the
 * header without a null check, so CreateViewModelsIfNeeded must run before it. Localization
 * replaces the title and cancel text.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Menu;
    using Jalnotec.Commerce.Core.ViewModels.Shop;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    public class QuoteRequestConfirmationViewModel : BaseQuoteDetailsViewModel
    {
        /// <summary>
        /// Created once and then reused; its QuoteNumberInfo is rewritten on every UpdateDataSource
        /// call.
        /// </summary>
        protected QuoteRequestConfirmationHeaderViewModel headerViewModel;
        /// <summary>
        /// Created once; holds the two async commands bound to ViewMyQuotes and ContinueShopping.
        /// </summary>
        protected QuoteRequestConfirmationFooterViewModel footerViewModel;
        protected override string ScreenName => AnalyticsConstants.ScreenNameQuoteRequestConfirmation;
        public override bool ShowItemMenuButton => true;
        public override bool ShowMessageCommunication => false;
        protected override string WebsitePath { get; } = string.Empty;

        public QuoteRequestConfirmationViewModel(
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
            ICartService cartService) : base(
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
                cartService)
        {
        }

        public override Task Initialize()
        {
            // The base task is captured, not awaited. The flag is set once the base's synchronous
            // part has run, and returning the task still lets the caller await the base work.
            var baseTask = base.Initialize();

            this.HasOverflowMenu = false;

            return baseTask;
        }

        protected override void ReloadLocalization()
        {
            // Base localization runs on the calling thread. Title and CancelButtonText are
            // assigned only after it completes, so these values replace any the base sets for
            // them.
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.QuoteConfirmation.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Close.Localized();
        }

        public override void CreateViewModelsIfNeeded()
        {
            base.CreateViewModelsIfNeeded();

            // Each helper creates its view model only while the field is null, so repeated calls
            // keep the same instances and the same command objects.
            this.CreateHeaderViewModelIfNeeded();
            this.CreateFooterViewModelIfNeeded();
        }

        public override void UpdateDataSource(MvxObservableCollection<CellGroupViewModel> list)
        {
            // A job quote gets the job wording; any other quote, or no quote at all, gets the
            // sales wording. When Quote is null the number argument is null, which string.Format
            // renders as empty text.
            this.headerViewModel.QuoteNumberInfo = this.Quote != null && this.Quote.IsJobQuote ?
                                                       string.Format(LocalizationConstants.Keyword.JobQuoteRequested.Localized(), this.Quote?.QuoteNumber) :
                                                       string.Format(LocalizationConstants.Keyword.SalesQuoteRequested.Localized(), this.Quote?.QuoteNumber);

            // A new group is built on each call, placing the given list between the same header
            // and footer instances.
            this.DataSource = new ListViewGroupViewModel
                                  {
                                      HeaderViewModel = this.headerViewModel,
                                      SectionViewModels = list,
                                      FooterViewModel = this.footerViewModel
                                  };
        }

        private void CreateHeaderViewModelIfNeeded()
        {
            if (this.headerViewModel != null)
            {
                return;
            }

            this.headerViewModel = new QuoteRequestConfirmationHeaderViewModel();
        }

        private void CreateFooterViewModelIfNeeded()
        {
            if (this.footerViewModel != null)
            {
                return;
            }

            this.footerViewModel = new QuoteRequestConfirmationFooterViewModel
                                       {
                                           ViewMyQuotesCommand = new MvxAsyncCommand(this.ViewMyQuotes),
                                           ContinueShoppingCommand = new MvxAsyncCommand(this.ContinueShopping)
                                       };
        }

        private async Task ViewMyQuotes()
        {
            // This screen stacked on top of another so NavigateBack will cause back out of both screens and to account tab
            if (this.deviceService.IsIOS)
            {
                await this.navigationService.Close(this);
            }

            // The tab switch happens after the iOS close, so the close acts on this screen's own
            // stack before the account tab is shown.
            this.platformService.ShowTab(TabIndex.Account);

            // Waits 500 ms after the tab switch before pushing QuoteViewModel, so the push happens
            // after the switch has had time to take effect.
            await Task.Delay(500);

            await this.navigationService.Navigate(typeof(QuoteViewModel));
        }

        private async Task ContinueShopping()
        {
            // The event carries the quote number, or a null value when no quote is loaded.
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventContinueShopping, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyQuoteNumber, this.Quote?.QuoteNumber);

            this.trackingService.TrackEvent(analyticsEvent);

            // Unlike ViewMyQuotes, the shop tab is shown before the iOS close, and nothing is
            // pushed afterwards.
            this.platformService.ShowTab(typeof(ShopViewModel));

            // This screen stacked on top of another so Close will cause close of both screens
            if (this.deviceService.IsIOS)
            {
                await this.navigationService.Close(this);
            }
        }

        protected override void Cancel()
        {
            // Close returns a task that is not awaited, because Cancel is void. The close finishes
            // asynchronously after Cancel returns, and any failure in it is not observed here.
            this.navigationService.Close(this);
        }
    }
}
