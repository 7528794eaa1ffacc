using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Checkout;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using QuoteStatusDto = Jalnotec.Commerce.API.Models.QuoteStatus;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// Shared part of the quote detail screens: it loads the quote with its lines, builds the
    /// information, messages, products and summary sections, and carries the quote actions (submit,
    /// delete, decline, accept). Each screen decides which actions it offers and adds its own
    /// header and footer in UpdateDataSource.
    /// </summary>
    public abstract class BaseQuoteDetailsViewModel : ViewModelBase<QuoteDto>
    {
        protected readonly IQuoteService quoteService;
        protected readonly IQuoteLineService quoteLineService;
        protected readonly ILocatorService locatorService;
        protected readonly INavigationState navigationState;
        protected readonly ISessionService sessionService;
        protected readonly IAuthenticationService authenticationService;
        protected readonly ICartService cartService;

        private DefaultTextCellViewModel quoteNumberViewModel;
        private DefaultTextCellViewModel statusViewModel;
        private DefaultTextCellViewModel dateSubmittedViewModel;
        private DefaultTextCellViewModel quoteExpirationDateViewModel;
        private DefaultTextCellViewModel jobNameViewModel;
        private DefaultTextCellViewModel customerNameViewModel;
        private DefaultTextCellViewModel userNameViewModel;
        private DefaultTextCellViewModel salesRepViewModel;
        private DefaultTextViewCellViewModel shipToFullAddressViewModel;
        private DefaultTextViewCellViewModel notesViewModel;
        private QuoteDetailsMessageViewModel messageViewModel;
        private DefaultErrorMessageCellViewModel noQuoteLinesViewModel;
        private DefaultTextCellViewModel subtotalViewModel;
        private DefaultTextCellViewModel totalViewModel;
        private List<QuoteLineViewModel> quoteLineViewModels;
        private ListViewGroupViewModel dataSource;
        private QuoteDto quote;
        private bool isSalesPerson;
        private bool noQuoteLinesFound;
        private string noQuoteLinesMessage;
        private int quoteExpireDays;
        private MvxAsyncCommand<QuoteDetailsMessageViewModel> viewMessageCommand;

        protected override string ScreenName => AnalyticsConstants.ScreenNameQuoteDetails;

        /// <summary>
        /// With no quote yet there is no page to link to, so the path is empty.
        /// </summary>
        protected override string WebsitePath => Quote == null ? string.Empty : $"redirectto/RfqQuoteDetailsPage?quoteId={Quote.Id}";

        public ListViewGroupViewModel DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        public QuoteDto Quote
        {
            get => quote;
            set
            {
                quote = value;
                RaisePropertyChanged(() => Quote);
            }
        }

        public bool IsSalesPerson
        {
            get => isSalesPerson;
            set
            {
                isSalesPerson = value;
                RaisePropertyChanged(() => IsSalesPerson);
            }
        }

        public bool NoQuoteLinesFound
        {
            get => noQuoteLinesFound;
            set
            {
                noQuoteLinesFound = value;
                RaisePropertyChanged(() => NoQuoteLinesFound);
            }
        }

        public string NoQuoteLinesMessage
        {
            get => noQuoteLinesMessage;
            set
            {
                noQuoteLinesMessage = value;
                RaisePropertyChanged(() => NoQuoteLinesMessage);
            }
        }

        /// <summary>
        /// How many days ahead a sales representative may set the expiration date; 0 or less means
        /// no limit.
        /// </summary>
        public int QuoteExpireDays
        {
            get => quoteExpireDays;
            set
            {
                quoteExpireDays = value;
                RaisePropertyChanged(() => QuoteExpireDays);
            }
        }

        /// <summary>
        /// Opens the quote messages; the tapped message row only says which screen to open.
        /// </summary>
        public MvxAsyncCommand<QuoteDetailsMessageViewModel> ViewMessageCommand =>
            viewMessageCommand = viewMessageCommand ?? new MvxAsyncCommand<QuoteDetailsMessageViewModel>(ViewMessages);

        /// <summary>
        /// Whether the footer offers submit and delete; no screen offers them unless it says so.
        /// </summary>
        public virtual bool CanBeSubmittedOrDeleted => false;

        /// <summary>
        /// Copied to every quote line, where it shows or hides the line's menu button.
        /// </summary>
        public virtual bool ShowItemMenuButton => false;

        public virtual string ItemMenuLabel => LocalizationConstants.Keyword.LineNotes.Localized();

        /// <summary>
        /// Adds the messages section and the Messages menu item.
        /// </summary>
        public virtual bool ShowMessageCommunication => true;

        protected BaseQuoteDetailsViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService,
            INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService,
            ILocalStorageService localStorageService, ICartLineService cartLineService, IQuoteService quoteService,
            IQuoteLineService quoteLineService, ISettingsService settingsService, ILocatorService locatorService,
            INavigationState navigationState, ISessionService sessionService, IAuthenticationService authenticationService,
            ICartService cartService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService,
                platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.quoteService = quoteService;
            this.quoteLineService = quoteLineService;
            this.locatorService = locatorService;
            this.navigationState = navigationState;
            this.sessionService = sessionService;
            this.authenticationService = authenticationService;
            this.cartService = cartService;
        }

        /// <summary>
        /// Only the Id of this quote is used to fetch it; LoadData replaces it with the fetched copy.
        /// </summary>
        public override void Prepare(QuoteDto parameter)
        {
            Quote = parameter;
        }

        /// <summary>
        /// The overflow menu flag is set before the first await, so a screen can switch it off right
        /// after calling this. The session is read before LoadData because the footers and the line
        /// menus depend on the salesperson flag.
        /// </summary>
        public override async Task Initialize()
        {
            IsLoading = true;
            HasOverflowMenu = true;
            NoQuoteLinesFound = false;
            ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(() => LoadData()),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingQuote.Localized()
            };

            await base.Initialize();

            var session = await sessionService.GetCurrentSession();
            IsSalesPerson = session != null && session.IsSalesPerson;

            var quoteSettings = await websiteService.GetQuoteSettingAsync();
            QuoteExpireDays = quoteSettings?.QuoteExpireDays ?? 0;

            CreateViewModelsIfNeeded();
            ReloadLocalization();
            await LoadData();
        }

        /// <summary>
        /// The title is the quote number once one is known.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            Title = string.IsNullOrEmpty(Quote?.QuoteNumber) ? LocalizationConstants.Keyword.MyQuoteDetails.Localized() : Quote.QuoteNumber;

            NoQuoteLinesMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameNoOrderLines, SiteMessageConstants.DefaultValueNoOrderLines);
        }

        /// <summary>
        /// The details reload flag is consumed here. The quote list flag (set after line notes are
        /// saved) only triggers a reload and is left for the list to consume.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName).WithProperty(
                AnalyticsConstants.EventPropertyQuoteNumber,
                Quote?.QuoteNumber));

            var shouldReload = false;
            if (navigationState.TryGetValue(CoreConstants.QuoteDetailsShouldReloadKey, out var reloadDetails))
            {
                shouldReload = (bool)reloadDetails;
                navigationState.Remove(CoreConstants.QuoteDetailsShouldReloadKey);
            }

            if (navigationState.TryGetValue(CoreConstants.QuoteShouldReloadKey, out var reloadQuotes) && (bool)reloadQuotes)
            {
                shouldReload = true;
            }

            if (shouldReload)
            {
                LoadData();
            }
        }

        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var menu = base.GetOverflowToolMenu();
            if (ShowMessageCommunication)
            {
                menu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.Messages.Localized(),
                    IsSelected = false,
                    Action = () => ViewMessages(null)
                });
            }

            return menu;
        }

        /// <summary>
        /// Fetches the quote again and rebuilds every line view model and section. A failed fetch
        /// keeps what is shown and raises the error view.
        /// </summary>
        public async Task LoadData()
        {
            DoesDataLoadingFailed = false;
            RefreshOnlineStatus();
            ShowOfflineMessage = IsOffline;
            try
            {
                Profiler.Start("BaseQuoteDetailsViewModel -> LoadData");

                var newQuote = await quoteService.GetQuote(Quote?.Id);
                if (newQuote == null)
                {
                    DoesDataLoadingFailed = true;
                    return;
                }

                // Line view models from an earlier load are unsubscribed before new ones replace
                // them, so a discarded line cannot start an update on this screen.
                if (quoteLineViewModels != null)
                {
                    foreach (var viewModel in quoteLineViewModels)
                    {
                        viewModel.QuoteLineUpdateHandler -= QuoteLineUpdateHandler;
                    }
                }

                var newQuoteLineViewModels = new List<QuoteLineViewModel>();
                if (newQuote.QuoteLineCollection != null)
                {
                    foreach (var quoteLine in newQuote.QuoteLineCollection)
                    {
                        var quoteLineViewModel = locatorService.Construct<QuoteLineViewModel>();
                        // IsJobQuote is read when QuoteLine is set, and QuoteStatus must follow
                        // QuoteLine, so the order here matters.
                        quoteLineViewModel.IsJobQuote = newQuote.IsJobQuote;
                        quoteLineViewModel.Prepare(quoteLine);
                        quoteLineViewModel.QuoteId = newQuote.Id;
                        quoteLineViewModel.QuoteStatus = newQuote.Status ?? string.Empty;
                        await quoteLineViewModel.Initialize();
                        quoteLineViewModel.ShowItemMenuButton = ShowItemMenuButton;
                        quoteLineViewModel.QuoteLineUpdateHandler += QuoteLineUpdateHandler;
                        newQuoteLineViewModels.Add(quoteLineViewModel);
                    }
                }

                quoteLineViewModels = newQuoteLineViewModels;
                Quote = newQuote;
                NoQuoteLinesFound = quoteLineViewModels.Count == 0;

                await ReloadDataSourceAsync();
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
                DoesDataLoadingFailed = true;
            }
            finally
            {
                IsLoading = false;
                Profiler.Stop("BaseQuoteDetailsViewModel -> LoadData");
            }
        }

        /// <summary>
        /// Sections in order: quote information, messages (when shown), products, then the
        /// summary when there are lines. Each screen then adds its own parts in UpdateDataSource.
        /// </summary>
        private async Task ReloadDataSourceAsync()
        {
            CreateViewModelsIfNeeded();
            UpdateInformationViewModels();

            var newSections = new MvxObservableCollection<CellGroupViewModel>();

            var informationCells = new MvxObservableCollection<object> { quoteNumberViewModel, statusViewModel, dateSubmittedViewModel };
            // A sales representative sets the expiration date on the requested screen instead.
            if (!IsSalesPerson && Quote?.ExpirationDate != null)
            {
                informationCells.Add(quoteExpirationDateViewModel);
            }

            if (Quote != null && Quote.IsJobQuote)
            {
                informationCells.Add(jobNameViewModel);
            }

            informationCells.Add(customerNameViewModel);
            if (IsSalesPerson)
            {
                informationCells.Add(userNameViewModel);
            }
            else if (!string.IsNullOrEmpty(Quote?.SalespersonName))
            {
                informationCells.Add(salesRepViewModel);
            }

            informationCells.Add(shipToFullAddressViewModel);
            if (!string.IsNullOrWhiteSpace(Quote?.Notes))
            {
                informationCells.Add(notesViewModel);
            }

            newSections.Add(new CellGroupViewModel
            {
                GroupTitle = LocalizationConstants.Keyword.QuoteInformation.Localized().ToUpper(CultureInfo.CurrentCulture),
                Cells = informationCells
            });

            if (ShowMessageCommunication)
            {
                newSections.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.Messages.Localized().ToUpper(CultureInfo.CurrentCulture),
                    Cells = new MvxObservableCollection<object> { messageViewModel }
                });
            }

            // With 3 lines the title is the upper-cased Products text followed by the upper-cased
            // Items format filled with 3, in parentheses.
            var lineCount = quoteLineViewModels?.Count ?? 0;
            var productsTitle = lineCount > 0
                ? $"{LocalizationConstants.Keyword.Products.Localized().ToUpper(CultureInfo.CurrentCulture)} ({string.Format(LocalizationConstants.Keyword.Items.Localized().ToUpper(CultureInfo.CurrentCulture), lineCount)})"
                : LocalizationConstants.Keyword.Products.Localized().ToUpper(CultureInfo.CurrentCulture);
            newSections.Add(new CellGroupViewModel
            {
                GroupTitle = productsTitle,
                Cells = lineCount > 0
                    ? new MvxObservableCollection<object>(quoteLineViewModels)
                    : new MvxObservableCollection<object> { noQuoteLinesViewModel }
            });

            if (lineCount > 0)
            {
                newSections.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.OrderSummary.Localized().ToUpper(CultureInfo.CurrentCulture),
                    Cells = new MvxObservableCollection<object> { subtotalViewModel, totalViewModel }
                });
            }

            UpdateDataSource(newSections);
        }

        /// <summary>
        /// Creates the shared cells once; their values are refreshed on every reload. Screens add
        /// their own cells after calling this.
        /// </summary>
        public virtual void CreateViewModelsIfNeeded()
        {
            if (quoteNumberViewModel != null)
            {
                return;
            }

            quoteNumberViewModel = CreateInformationCell(LocalizationConstants.Keyword.QuoteSign.Localized());
            statusViewModel = CreateInformationCell(LocalizationConstants.Keyword.Status.Localized());
            dateSubmittedViewModel = CreateInformationCell(LocalizationConstants.Keyword.DateSubmitted.Localized());
            quoteExpirationDateViewModel = CreateInformationCell(LocalizationConstants.Keyword.ExpirationDate.Localized());
            jobNameViewModel = CreateInformationCell(LocalizationConstants.Keyword.JobName.Localized());
            customerNameViewModel = CreateInformationCell(LocalizationConstants.Keyword.Customer.Localized());
            userNameViewModel = CreateInformationCell(LocalizationConstants.Keyword.User.Localized());
            salesRepViewModel = CreateInformationCell(LocalizationConstants.Keyword.SalesRep.Localized());
            shipToFullAddressViewModel = new DefaultTextViewCellViewModel
            {
                IsEditable = false,
                IsBorderHidden = true,
                Hint = LocalizationConstants.Keyword.ShippingAddress.Localized()
            };
            notesViewModel = new DefaultTextViewCellViewModel
            {
                IsEditable = false,
                IsBorderHidden = true,
                Hint = LocalizationConstants.Keyword.Notes.Localized()
            };
            messageViewModel = new QuoteDetailsMessageViewModel();
            noQuoteLinesViewModel = new DefaultErrorMessageCellViewModel();
            subtotalViewModel = CreateInformationCell(LocalizationConstants.Keyword.Subtotal.Localized());
            totalViewModel = CreateInformationCell(LocalizationConstants.Keyword.Total.Localized());
        }

        /// <summary>
        /// Each screen builds its DataSource from the shared sections, adding its header, footer or
        /// extra cells.
        /// </summary>
        public abstract void UpdateDataSource(MvxObservableCollection<CellGroupViewModel> list);

        private static DefaultTextCellViewModel CreateInformationCell(string hint)
        {
            return new DefaultTextCellViewModel
            {
                IsEditable = false,
                IsHalfScreen = true,
                IsBorderHidden = true,
                Hint = hint
            };
        }

        private void UpdateInformationViewModels()
        {
            quoteNumberViewModel.Value = Quote?.QuoteNumber;
            statusViewModel.Value = Quote?.StatusDisplay;
            dateSubmittedViewModel.Value = Quote?.OrderDate == null
                ? string.Empty
                : Quote.OrderDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture);
            quoteExpirationDateViewModel.Value = Quote?.ExpirationDate == null
                ? string.Empty
                : Quote.ExpirationDate.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture);
            jobNameViewModel.Value = Quote?.JobName;
            customerNameViewModel.Value = Quote?.CustomerName;
            userNameViewModel.Value = Quote?.UserName;
            salesRepViewModel.Value = Quote?.SalespersonName;
            shipToFullAddressViewModel.Value = Quote?.ShipToFullAddress;
            notesViewModel.Value = Quote?.Notes;
            subtotalViewModel.Value = Quote?.OrderSubTotalDisplay;
            totalViewModel.Value = Quote?.OrderGrandTotalDisplay;
            noQuoteLinesViewModel.ErrorMessage = NoQuoteLinesMessage;

            // The row shows the newest message; with none it says so, and a tap still opens the
            // messages screen where the first one can be written.
            var lastMessage = Quote?.MessageCollection?.OrderByDescending(o => o.CreatedDate).FirstOrDefault();
            messageViewModel.MessageDateTitle = lastMessage?.DisplayName ?? string.Empty;
            messageViewModel.MessageDateDisplay = lastMessage == null
                ? string.Empty
                : lastMessage.CreatedDate.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture);
            messageViewModel.MessageContent = lastMessage == null
                ? LocalizationConstants.Keyword.NoMessageItem.Localized()
                : lastMessage.Body;
        }

        private async Task ViewMessages(QuoteDetailsMessageViewModel message)
        {
            if (Quote == null)
            {
                return;
            }

            await navigationService.Navigate<QuoteCommunicationsViewModel, QuoteDto>(Quote);
        }

        /// <summary>
        /// Only updates raised with a QuoteLine as sender are handled. The line is saved and the
        /// whole quote is fetched again, so totals follow the new quantity.
        /// </summary>
        private async void QuoteLineUpdateHandler(object sender, EventArgs e)
        {
            if (!(sender is QuoteLine quoteLine) || Quote == null)
            {
                return;
            }

            try
            {
                IsLoading = true;
                var updatedLine = await quoteLineService.UpdateQuoteLine(Quote.Id, quoteLine);
                if (updatedLine == null)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.UpdateFailed.Localized());
                }
                else
                {
                    navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }

            await LoadData();
        }

        /// <summary>
        /// Sends the quote to the buyer (AwaitingApproval). The screen then shows the quote as the
        /// server returns it; on failure the quote is fetched again so no local change stays.
        /// </summary>
        protected async Task SubmitQuote()
        {
            if (Quote == null)
            {
                return;
            }

            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            IsLoading = true;
            try
            {
                if (!QuoteStatusDto.AwaitingApproval.ToString().Equals(Quote.Status, StringComparison.OrdinalIgnoreCase))
                {
                    Quote.Status = QuoteStatusDto.AwaitingApproval.ToString();
                }

                var updatedQuote = await quoteService.UpdateQuote(Quote);
                if (updatedQuote != null)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                    navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                }
                else
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }

            await LoadData();
        }

        /// <summary>
        /// Asks first; a deleted quote closes the screen and the quote list reloads.
        /// </summary>
        protected async Task DeleteQuote()
        {
            if (Quote == null)
            {
                return;
            }

            var message = await websiteService.GetSiteMessage(SiteMessageConstants.NameDeleteQuoteConfirmation, SiteMessageConstants.DefaultDeleteQuoteConfirmation);
            var alertResult = await platformService.DisplayAlertAsync(
                LocalizationConstants.Keyword.DeleteQuote.Localized(),
                message,
                LocalizationConstants.Keyword.Delete.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());
            if (alertResult != AlertAction.Ok)
            {
                return;
            }

            IsLoading = true;
            try
            {
                var deleted = await quoteService.DeleteQuote(Quote.Id);
                if (deleted)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                    navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                    await navigationService.Close(this);
                }
                else
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The buyer declines a quote sent to them; the screen closes and the quote list reloads.
        /// </summary>
        protected async Task DeclineQuote()
        {
            await AnswerQuote(QuoteStatusDto.Declined);
        }

        /// <summary>
        /// A job quote is accepted by status and becomes an active job. A sales quote is accepted
        /// by checking it out like a cart, the same way a job quote order is placed.
        /// </summary>
        protected async Task AcceptQuote()
        {
            if (Quote == null)
            {
                return;
            }

            if (Quote.IsJobQuote)
            {
                await AnswerQuote(QuoteStatusDto.JobAccepted);
                return;
            }

            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            if (!await authenticationService.IsAuthenticatedAsync())
            {
                await DisplayNotSignedInAlert(LocalizationConstants.Keyword.SignInBeforeCheckout.Localized(), TabIndex.Cart, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, false);
                return;
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventBeginCheckout, ScreenName).WithProperty(
                AnalyticsConstants.EventPropertyValue,
                Quote.OrderGrandTotal.ToString(CultureInfo.InvariantCulture)));

            var checkoutUrl = await appConfigurationService.CheckoutUrl();
            if (!string.IsNullOrEmpty(checkoutUrl))
            {
                var url = await websiteService.GetAuthorizedURL(checkoutUrl);
                if (url != null)
                {
                    platformService.DisplayUrl(url);
                }
                else
                {
                    DisplayDataErrorPopup();
                }

                return;
            }

            // Lines already in the cart stay there; the buyer is told so before going on.
            var currentCart = await cartService.GetCurrentCart(true, false, false, false, false, false);
            if (currentCart?.CartLines != null && currentCart.CartLines.Count > 0)
            {
                var alertResult = await platformService.DisplayAlertAsync(
                    string.Empty,
                    LocalizationConstants.Keyword.AcceptQuoteMessage.Localized(),
                    LocalizationConstants.Keyword.Continue.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());
                if (alertResult == AlertAction.Cancel)
                {
                    return;
                }
            }

            // The quote itself is handed to the cart view model as its cart.
            var cartViewModel = locatorService.Construct<CartViewModel>();
            cartViewModel.Cart = Quote;
            await cartViewModel.Initialize();
            cartViewModel.IsAcceptQuote = true;
            var result = await navigationService.Navigate<CartViewModel, CheckoutResult>(typeof(CheckoutViewModel), cartViewModel);

            // A null result or an incomplete checkout leaves this screen open.
            if (result != null && result.IsCompleted)
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                if (deviceService.IsAndroid)
                {
                    await Task.Delay(250);
                }

                await navigationService.Close(this);
                platformService.ShowTab(TabIndex.Shop);
            }
        }

        /// <summary>
        /// Saves the buyer's answer. On success the screen closes and the quote list reloads; on
        /// failure the quote is fetched again so the local status change does not stay.
        /// </summary>
        private async Task AnswerQuote(QuoteStatusDto status)
        {
            if (Quote == null)
            {
                return;
            }

            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            IsLoading = true;
            try
            {
                Quote.Status = status.ToString();
                var updatedQuote = await quoteService.UpdateQuote(Quote);
                if (updatedQuote != null)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                    navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                    IsLoading = false;
                    await navigationService.Close(this);
                    return;
                }

                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }

            await LoadData();
        }
    }
}
