/*
 * Shows the message thread of one quote and posts new messages to it. Prepare stores the incoming
 * QuoteDto, Initialize sets the title and the retry handler, and then calls LoadData. LoadData
 * fetches the quote again by Id, builds one prepared and initialized QuoteMessageViewModel per
 * message, and rebuilds Sections as a single untitled group of those cells. SendMessage posts a
 * MessageDto through the message service. On success it reloads and leaves a flag in the shared
 * navigation state so the quote details screen reloads. ViewAppearing reads and removes a similar
 * flag that tells this screen to reload.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// Prepare has to run before Initialize, because Title and the Id used by LoadData both come
    /// from the Quote it stores.
    /// </summary>
    public class QuoteCommunicationsViewModel : ViewModelBase<QuoteDto>
    {
        private readonly IQuoteService quoteService;
        private readonly ILocatorService locatorService;
        private readonly ISessionService sessionService;
        private readonly INavigationState navigationState;
        private readonly IMessageService messageService;
        /// <summary>
        /// The last list of message view models that was built. It is left as it was when a
        /// reloaded quote has a null MessageCollection, so Sections keeps showing the previous
        /// messages.
        /// </summary>
        private List<QuoteMessageViewModel> quoteMessageViewModels;
        protected override string ScreenName => AnalyticsConstants.ScreenNameQuoteMesages;
        protected override string WebsitePath { get; } = string.Empty;
        /// <summary>
        /// Replaced with a new object on each reload rather than changed in place, so bindings see
        /// one Sections change per load.
        /// </summary>
        private ListViewGroupViewModel sections;
        public ListViewGroupViewModel Sections
        {
            get { return sections; }
            set { sections = value; RaisePropertyChanged(() => Sections); }
        }

        private QuoteDto quote;
        public QuoteDto Quote
        {
            get { return quote; }
            set { quote = value; RaisePropertyChanged(() => Quote); }
        }

        /// <summary>
        /// Set only in LoadData's finally block: true when the current Quote has no messages or a
        /// null collection.
        /// </summary>
        private bool notFound;
        public bool NotFound
        {
            get { return notFound; }
            set { notFound = value; RaisePropertyChanged(() => NotFound); }
        }
        
        private string messageText;
        public string MessageText
        {
            get { return messageText; }
            set { messageText = value; RaisePropertyChanged(() => MessageText); }
        }

        private string messagePlaceholder;
        public string MessagePlaceholder
        {
            get { return messagePlaceholder; }
            set { messagePlaceholder = value; RaisePropertyChanged(() => MessagePlaceholder); }
        }

        private MvxAsyncCommand<string> sendMessageCommand;
        public MvxAsyncCommand<string> SendMessageCommand
        {
            get
            {
                // Created on first access and then reused, so every binding shares one command
                // instance.
                sendMessageCommand = sendMessageCommand ?? new MvxAsyncCommand<string>(SendMessage);
                return sendMessageCommand;
            }
        }

        public QuoteCommunicationsViewModel(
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
            ISettingsService settingsService,
            ILocatorService locatorService,
            INavigationState navigationState,
            IMessageService messageService,
            ISessionService sessionService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.quoteService = quoteService;
            this.locatorService = locatorService;
            this.navigationState = navigationState;
            this.sessionService = sessionService;
            this.messageService = messageService;
        }

        public override async Task Initialize()
        {
            // Cleared in LoadData's finally block, whether loading succeeds, returns early or
            // throws.
            IsLoading = true;
            // Uses the quote passed to Prepare; the title is null when no quote was given.
            Title = Quote?.QuoteNumber;
            HasOverflowMenu = false;
            NotFound = false;
            // Retry runs the same LoadData path as the first load.
            ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(async () => await LoadData()),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingQuoteMessage.Localized()
            };
            await LoadData();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            // Runs on each localization reload, so the placeholder follows a language change.
            MessagePlaceholder = LocalizationConstants.Keyword.Message.Localized();
        }

        public override void Prepare(QuoteDto parameter)
        {
            Quote = parameter;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName).WithProperty(AnalyticsConstants.EventViewScreen, Quote?.QuoteNumber));
            // Another screen sets this flag. It is removed whether it is true or false, so only
            // the next appearance acts on it.
            if (navigationState.TryGetValue(CoreConstants.QuoteMessagesShouldReloadKey, out object shouldReload))
            {
                if ((bool)shouldReload)
                {
                    // Not awaited, so the reload continues after ViewAppearing returns; LoadData
                    // catches its own exceptions.
                    LoadData();
                }
                navigationState.Remove(CoreConstants.QuoteMessagesShouldReloadKey);
            }
        }

        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        public async Task LoadData()
        {
            try
            {
                // Paired with Profiler.Stop in the finally block, so the measurement ends on every
                // exit path.
                Profiler.Start("QuoteCommunicationsViewModel -> LoadData");
                DoesDataLoadingFailed = false;
                RefreshOnlineStatus();
                // Online status is refreshed before the request, so the offline banner matches the
                // state at load time.
                ShowOfflineMessage = IsOffline;

                QuoteDto updatedQuote = await quoteService.GetQuote(Quote?.Id);
                // A null result counts as a failure. The finally block still runs, so IsLoading is
                // cleared and NotFound is computed from the previous Quote.
                if (updatedQuote == null)
                {
                    DoesDataLoadingFailed = true;
                    return;
                }

                // Message view models are rebuilt only when the collection exists; otherwise the
                // earlier list is kept.
                if (updatedQuote.MessageCollection != null)
                {
                    List<QuoteMessageViewModel> newQuoteMessageDataSource = new List<QuoteMessageViewModel>();
                    foreach (QuoteMessage message in updatedQuote.MessageCollection)
                    {
                        // Each message is prepared and then awaited in turn, so the cell order
                        // matches MessageCollection.
                        QuoteMessageViewModel quoteMessageViewModel = locatorService.Construct<QuoteMessageViewModel>();
                        quoteMessageViewModel.Prepare(message);
                        await quoteMessageViewModel.Initialize();
                        newQuoteMessageDataSource.Add(quoteMessageViewModel);
                    }
                    // The new list replaces the old one only after every message is built, so an
                    // exception partway through leaves the old list in place.
                    quoteMessageViewModels = newQuoteMessageDataSource;
                }

                // Quote is updated before the data source is rebuilt, and NotFound in finally
                // reads this new value.
                Quote = updatedQuote;
                await ReloadDataSourceAsync();
            }
            catch (Exception ex)
            {
                trackingService.TrackException(ex);
                DoesDataLoadingFailed = true;
            }
            finally
            {
                IsLoading = false;
                // With 3 messages NotFound is false; with a count of 0 or a null collection it is
                // true.
                NotFound = Quote?.MessageCollection == null || !(Quote.MessageCollection.Count > 0);
                Profiler.Stop("QuoteCommunicationsViewModel -> LoadData");
            }
        }

        private async Task ReloadDataSourceAsync()
        {
            // If no message list has ever been built, Sections ends up with zero groups.
            MvxObservableCollection<CellGroupViewModel> list = new MvxObservableCollection<CellGroupViewModel>();
            if (quoteMessageViewModels != null)
            {
                // All messages go into one group with an empty title.
                list.Add(new CellGroupViewModel
                {
                    GroupTitle = string.Empty,
                    Cells = new MvxObservableCollection<object>(quoteMessageViewModels)
                });
            }
            Sections = new ListViewGroupViewModel { SectionViewModels = list };
        }

        private async Task SendMessage(string message)
        {
            // Null or empty text is ignored, but whitespace-only text is still sent.
            if (string.IsNullOrEmpty(message)) { return; }

            // The message is addressed to the user who started the quote. The subject joins the
            // localized Quote keyword, the order number and the localized Communication keyword
            // with spaces.
            MessageDto newMessage = new MessageDto
            {
                CustomerOrderId = Quote?.Id,
                Message = message,
                ToUserProfileName = Quote?.InitiatedByUserName,
                Subject = $"{LocalizationConstants.Keyword.Quote.Localized()} {Quote?.OrderNumber} {LocalizationConstants.Keyword.Communication.Localized()}",
                Process = "RFQ"
            };
            try
            {
                // On success, LoadData's finally block clears IsLoading before this method's
                // finally block does.
                IsLoading = true;
                MessageDto result = await messageService.AddMessage(newMessage);
                // A non-null result counts as success. Messages are reloaded first, then the
                // details screen is flagged to reload, and then the success toast is shown.
                if (result != null)
                {
                    await LoadData();
                    navigationState.Set(CoreConstants.QuoteDetailsShouldReloadKey, true);
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized(), 3);
                }
                else
                {
                    // A null result shows the same failure toast as an exception.
                    platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized(), 3);
                }
            }
            catch (Exception ex)
            {
                trackingService.TrackException(ex);
                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized(), 3);
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
