/*
 * Backs the details screen for one quote. It takes the quote passed in at navigation, fetches the
 * full record from the job quote service, and lays it out as grouped list sections: an empty
 * leading group, an information group and a products group of per-line view models. Each line view
 * model raises an update event, and this class uses it to recompute whether the generate order
 * action is enabled. Generating an order writes the entered quantities into the quote, sends them
 * through the service, and hands the returned quote to the accept flow. Prepare must run before
 * Initialize, because loading reads the prepared quote's Id.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Services.Interfaces;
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

    /// <summary>
    /// Presents a single quote and drives its conversion into an order, either through the in-app
    /// cart and checkout screens or through an authorized external checkout URL.
    /// </summary>
    public class JobQuoteDetailsViewModel : ViewModelBase<JobQuoteDto>
    {
        internal readonly IJobQuoteService jobQuoteService;
        internal readonly ILocatorService locatorService;
        internal readonly ISessionService sessionService;
        /// <summary>
        /// Shared key-value state between screens, used here to receive a one-time reload request
        /// on appearance and to post one for the quote list after a completed checkout.
        /// </summary>
        internal readonly INavigationState navigationState;
        private readonly ICartService cartService;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// The four information cells are built once, while their fields are null, so their values
        /// come from whichever quote was present at that moment.
        /// </summary>
        private DefaultTextCellViewModel jobNameViewModel;
        private DefaultTextCellViewModel expirationDateViewModel;
        private DefaultTextCellViewModel customerNameViewModel;
        private DefaultTextViewCellViewModel shipToFullAddressViewModel;
        /// <summary>
        /// Line view models from the last load whose quote had a line collection; a load whose
        /// collection is null keeps the previous list.
        /// </summary>
        private List<JobQuoteLineViewModel> jobQuoteLineViewModels;
        private ListViewGroupViewModel sections;
        /// <summary>
        /// Starts as the navigation parameter from Prepare and is replaced by the fetched record on
        /// each successful load.
        /// </summary>
        private JobQuoteDto jobQuote;
        private bool noQuoteLinesFound;
        private string noQuoteLinesMessage;
        private bool isSalesPerson;
        private string generateOrderButtonTitle;
        private MvxAsyncCommand generateOrderCommand;
        private bool isGenerateOrderEnabled;

        /// <summary>
        /// Screen name attached to the view and begin-checkout analytics events raised below.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameQuoteDetails;

        /// <summary>
        /// A Type of exactly "Job" (case-sensitive) selects the job quote page, and any other type
        /// selects the plain quote page, both keyed by the quote Id; with no quote the path is
        /// empty.
        /// </summary>
        protected override string WebsitePath
        {
            get
            {
                if (JobQuote == null) return string.Empty;
                return JobQuote.Type == "Job" ?
                    $"redirectto/RfqJobQuoteDetailsPage?jobQuoteId={JobQuote.Id}" :
                    $"redirectto/RfqQuoteDetailsPage?quoteId={JobQuote.Id}";
            }
        }

        public ListViewGroupViewModel DataSource
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        public JobQuoteDto JobQuote
        {
            get => jobQuote;
            set
            {
                jobQuote = value;
                RaisePropertyChanged(() => JobQuote);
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

        public bool IsSalesPerson
        {
            get => isSalesPerson;
            set
            {
                isSalesPerson = value;
                RaisePropertyChanged(() => IsSalesPerson);
            }
        }

        public string GenerateOrderButtonTitle
        {
            get => generateOrderButtonTitle;
            set
            {
                generateOrderButtonTitle = value;
                RaisePropertyChanged(() => GenerateOrderButtonTitle);
            }
        }

        public MvxAsyncCommand GenerateOrderCommand
        {
            get
            {
                // Created on first read and cached, so every binding receives the same command
                // instance.
                generateOrderCommand = generateOrderCommand ?? new MvxAsyncCommand(GenerateOrder);
                return generateOrderCommand;
            }
        }

        public bool IsGenerateOrderEnabled
        {
            get => isGenerateOrderEnabled;
            set
            {
                isGenerateOrderEnabled = value;
                RaisePropertyChanged(() => IsGenerateOrderEnabled);
            }
        }

        public JobQuoteDetailsViewModel(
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
            IJobQuoteService jobQuoteService,
            ISettingsService settingsService,
            ILocatorService locatorService,
            INavigationState navigationState,
            ISessionService sessionService,
            IAuthenticationService authenticationService,
            ICartService cartService) :
                base(
                    websiteService,
                    appConfigurationService,
                    trackingService,
                    clientService,
                    deviceService,
                    networkService,
                    platformService,
                    navigationService,
                    cartLineService,
                    localStorageService,
                    settingsService)
        {
            this.jobQuoteService = jobQuoteService;
            this.locatorService = locatorService;
            this.navigationState = navigationState;
            this.sessionService = sessionService;
            this.authenticationService = authenticationService;
            this.cartService = cartService;
        }

        public override async Task Initialize()
        {
            // These flags are set before the first await so the view opens in a loading state with
            // the generate button disabled until a line update enables it.
            IsLoading = true;
            HasOverflowMenu = true;
            NoQuoteLinesFound = false;
            IsGenerateOrderEnabled = false;
            // Retry reruns the whole LoadData pass, which also resets the failure flag.
            ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(() => LoadData()),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingQuote.Localized()
            };
            var session = await sessionService.GetCurrentSession();
            // A missing session counts as not a salesperson. This is read before LoadData because
            // each line view model copies the cached flag when it is built.
            IsSalesPerson = session != null && session.IsSalesPerson;

            // Builds the information cells from the prepared quote before any fetch; later calls
            // leave the existing cells as they are.
            CreateViewModelsIfNeeded();
            ReloadLocalization();
            await LoadData();
        }

        protected override async void ReloadLocalization()
        {
            // Falls back to the given default text when the site message is not configured.
            NoQuoteLinesMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameNoOrderLines, SiteMessageConstants.DefaultValueNoOrderLines);

            // Shows the quote's order number once a quote is present, and the generic localized
            // heading otherwise.
            Title = JobQuote == null ? LocalizationConstants.Keyword.MyQuoteDetails.Localized() : JobQuote.OrderNumber;
            GenerateOrderButtonTitle = LocalizationConstants.Keyword.GenerateOrder.Localized();
        }

        public override void Prepare(JobQuoteDto parameter)
        {
            // Only the Id of this object is used by LoadData, and the fetched quote then replaces
            // it.
            JobQuote = parameter;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The order number is sent as the property value, or null when no quote has been
            // prepared.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName).WithProperty(
                AnalyticsConstants.EventViewScreen,
                JobQuote?.OrderNumber));

            // Another screen can set this key to request a refresh. The key is removed whether it
            // was true or false, so a request triggers at most one reload, and LoadData is started
            // here without being awaited.
            if (navigationState.TryGetValue(CoreConstants.QuoteDetailsShouldReloadKey, out var shouldReload))
            {
                if ((bool)shouldReload)
                {
                    LoadData();
                }

                navigationState.Remove(CoreConstants.QuoteDetailsShouldReloadKey);
            }
        }

        protected override void Cancel()
        {
            // Back or cancel simply closes this screen, with no other cleanup.
            navigationService.Close(this);
        }

        public async Task LoadData()
        {
            // Clears any previous failure state and refreshes the offline indicator before
            // fetching.
            DoesDataLoadingFailed = false;
            RefreshOnlineStatus();
            ShowOfflineMessage = IsOffline;
            try
            {
                Profiler.Start("JobQuoteDetailsViewModel -> LoadData");

                // Detaches the handlers from the previous load's line view models so those
                // discarded objects stop calling back into this screen.
                if (jobQuoteLineViewModels != null)
                {
                    // Remove old Event Handlers
                    foreach (var viewModel in jobQuoteLineViewModels)
                    {
                        viewModel.JobQuoteLineUpdateHandler -= JobQuoteLineUpdateHandler;
                    }
                }

                // A null Id is passed through when no quote was prepared. A null result marks the
                // load as failed and returns early, leaving the old quote and lines in place; the
                // finally block still clears IsLoading.
                var newJobQuote = await jobQuoteService.GetJobQuote(JobQuote?.Id);

                if (newJobQuote == null)
                {
                    DoesDataLoadingFailed = true;
                    return;
                }

                if (newJobQuote.JobQuoteLineCollection != null)
                {
                    var newQuoteLineDataSource = new List<JobQuoteLineViewModel>();
                    foreach (var jobQuoteLine in newJobQuote.JobQuoteLineCollection)
                    {
                        // Each line gets a freshly constructed view model that is prepared,
                        // initialized, subscribed to and given the cached salesperson flag. The
                        // new list replaces the old one only after every line has been built.
                        var quoteLineViewModel = locatorService.Construct<JobQuoteLineViewModel>();
                        quoteLineViewModel.Prepare(jobQuoteLine);
                        await quoteLineViewModel.Initialize();
                        quoteLineViewModel.JobQuoteLineUpdateHandler += JobQuoteLineUpdateHandler;

                        quoteLineViewModel.IsSalePerson = isSalesPerson;
                        newQuoteLineDataSource.Add(quoteLineViewModel);
                    }

                    jobQuoteLineViewModels = newQuoteLineDataSource;
                }

                JobQuote = newJobQuote;

                // True when the fetched quote has no line collection or an empty one.
                NoQuoteLinesFound = JobQuote?.JobQuoteLineCollection == null || JobQuote.JobQuoteLineCollection.Count <= 0;

                // Rebuilds the sections only after JobQuote is replaced, so the products header
                // counts the new lines.
                await ReloadDataSourceAsync();
            }
            catch (Exception e)
            {
                // Any exception from the fetch or the line setup is reported to tracking and shown
                // as a load failure instead of propagating.
                trackingService.TrackException(e);
                DoesDataLoadingFailed = true;
            }
            finally
            {
                // Runs on every path, including the early return and the failure path, so the
                // loading indicator always clears.
                IsLoading = false;
                Profiler.Stop("JobQuoteDetailsViewModel -> LoadData");
            }
        }

        private async Task ReloadDataSourceAsync()
        {
            // Makes sure the information cells exist before they are placed in the group below.
            CreateViewModelsIfNeeded();
            var newSections = new MvxObservableCollection<CellGroupViewModel>();
            // The first section is an empty group with no title and no cells, placed ahead of the
            // information group.
            newSections.Add(new CellGroupViewModel());

            var informationViewModel = new CellGroupViewModel
            {
                GroupTitle = LocalizationConstants.Keyword.QuoteInformation.Localized().ToUpper(CultureInfo.CurrentCulture),
                Cells = new MvxObservableCollection<object>
                {
                    jobNameViewModel,
                    expirationDateViewModel,
                    customerNameViewModel,
                    shipToFullAddressViewModel
                }
            };

            newSections.Add(informationViewModel);

            // The products group is added only once some load has produced line view models.
            if (jobQuoteLineViewModels != null)
            {
                // The localized Items text is used as a format string, with the line count as its
                // argument. For example, if Products localizes to "Products" and Items to "{0}
                // Items", a three-line quote yields "PRODUCTS (3 ITEMS)"; with no lines the header
                // is just "PRODUCTS".
                var itemNumberString = JobQuote?.JobQuoteLineCollection != null && JobQuote.JobQuoteLineCollection.Count > 0 ?
                    $"{LocalizationConstants.Keyword.Products.Localized().ToUpper(CultureInfo.CurrentCulture)} ({string.Format(LocalizationConstants.Keyword.Items.Localized().ToUpper(CultureInfo.CurrentCulture), JobQuote.JobQuoteLineCollection.Count)})" :
                    $"{LocalizationConstants.Keyword.Products.Localized().ToUpper(CultureInfo.CurrentCulture)}";
                newSections.Add(new CellGroupViewModel
                {
                    GroupTitle = itemNumberString,
                    Cells = new MvxObservableCollection<object>(jobQuoteLineViewModels)
                });
            }

            // Wraps the groups in a new list model and assigns DataSource, which raises the change
            // that rebinds the view.
            UpdateDataSource(newSections);
        }

        private void CreateInformationViewModelIfNeeded()
        {
            // All four cells are read-only, half-width and borderless, and they are built only
            // while their field is still null.
            if (jobNameViewModel == null)
            {
                jobNameViewModel = new DefaultTextCellViewModel
                {
                    Value = JobQuote?.JobName,
                    IsEditable = false,
                    IsHalfScreen = true,
                    IsBorderHidden = true,
                    Hint = LocalizationConstants.Keyword.JobName.Localized()
                };
            }

            if (expirationDateViewModel == null)
            {
                // A missing expiration date shows as empty text; otherwise it is formatted with
                // the core date format in the current culture.
                expirationDateViewModel = new DefaultTextCellViewModel
                {
                    Value = JobQuote?.ExpirationDate == null ?
                        string.Empty :
                        JobQuote?.ExpirationDate?.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture),
                    IsEditable = false,
                    IsHalfScreen = true,
                    IsBorderHidden = true,
                    Hint = LocalizationConstants.Keyword.ExpirationDate.Localized()
                };
            }

            if (customerNameViewModel == null)
            {
                customerNameViewModel = new DefaultTextCellViewModel
                {
                    Value = JobQuote?.CustomerName,
                    IsEditable = false,
                    IsHalfScreen = true,
                    IsBorderHidden = true,
                    Hint = LocalizationConstants.Keyword.Customer.Localized()
                };
            }

            if (shipToFullAddressViewModel == null)
            {
                // The address uses the text-view cell type, unlike the other three cells, which
                // use the single-line cell type.
                shipToFullAddressViewModel = new DefaultTextViewCellViewModel
                {
                    Value = JobQuote?.ShipToFullAddress,
                    IsEditable = false,
                    IsHalfScreen = true,
                    IsBorderHidden = true,
                    Hint = LocalizationConstants.Keyword.ShippingAddress.Localized()
                };
            }
        }

        private async void JobQuoteLineUpdateHandler(object sender, EventArgs e)
        {
            // The check runs only when the event's sender is a JobQuoteLine; updates from any
            // other sender leave the button state unchanged.
            if (sender is JobQuoteLine)
            {
                // The button is enabled only when the quote has an expiration date no earlier than
                // DateTime.Today, at least one line has a positive quantity, and every line
                // reports a valid quantity. For example, quantities 0 and 5 with both lines valid
                // and an expiration date of today enable it; an expiration date of yesterday
                // disables it whatever the quantities.
                IsGenerateOrderEnabled = JobQuote?.ExpirationDate != null && JobQuote.ExpirationDate >= DateTime.Today && jobQuoteLineViewModels.Any(x => x.JobOrderQty > 0) && jobQuoteLineViewModels.All(x => x.IsValidJobOrderQty);
            }
        }

        public virtual async Task GenerateOrder()
        {
            // Once a job quote is a definitive order, we want to remove any zero line item orders from our update parameter.
            foreach (var invalidQuoteLine in jobQuoteLineViewModels.Where(x => x.JobOrderQty <= 0))
            {
                // This mutates the quote's own line collection, so lines with zero or negative
                // entered quantities drop out of the quote held by this screen as well as out of
                // the update.
                JobQuote.JobQuoteLineCollection.Remove(invalidQuoteLine.JobQuoteLine);
            }

            // A lazy query, so it is re-evaluated for every line matched in the loop below.
            var validJobOrderLines = jobQuoteLineViewModels.Where(x => x.JobOrderQty > 0);
            foreach (var jobOrderQtyLine in JobQuote.JobQuoteLineCollection)
            {
                // Matches by Equals on the line object. A line with no matching view model keeps
                // the QtyOrdered it already had.
                var jobQuoteLineModel = validJobOrderLines.FirstOrDefault(x => x.JobQuoteLine.Equals(jobOrderQtyLine));
                if (jobQuoteLineModel != null)
                {
                    jobOrderQtyLine.QtyOrdered = jobQuoteLineModel.JobOrderQty;
                }
            }

            // For example, lines A with quantity 0 and B with quantity 4 leave only B here, sent
            // with QtyOrdered 4.
            var jobQuoteUpdateParameter = new JobQuoteUpdateParameter()
            {
                JobQuoteId = JobQuote.Id,
                JobQuoteLineCollection = new List<JobQuoteLineUpdate>()
            };

            // Grab our saved updates and make sure to convert to our JobQuoteLineUpdate object.
            foreach (var jobQuoteLine in JobQuote.JobQuoteLineCollection)
            {
                jobQuoteUpdateParameter.JobQuoteLineCollection.Add(new JobQuoteLineUpdate()
                {
                    Id = jobQuoteLine.Id,
                    QtyOrdered = jobQuoteLine.QtyOrdered
                });
            }

            // A null result from the update makes AcceptJobQuote return without doing anything.
            var updatedJobQuote = await jobQuoteService.UpdateJobQuote(jobQuoteUpdateParameter);

            await AcceptJobQuote(updatedJobQuote);
        }

        public virtual async Task AcceptJobQuote(JobQuoteDto jobQuote)
        {
            // Checks run in this order: a null quote returns, offline shows a popup, and
            // authentication decides between checkout and the sign-in prompt.
            if (jobQuote == null) return;
            RefreshOnlineStatus();

            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            if (await authenticationService.IsAuthenticatedAsync())
            {
                // Records the start of checkout, with the quote's grand total as text.
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventBeginCheckout, ScreenName).WithProperty(
                    AnalyticsConstants.EventPropertyValue,
                    jobQuote?.OrderGrandTotal.ToString()));

                var checkoutUrl = await appConfigurationService.CheckoutUrl();
                // A null or empty checkout URL selects the in-app cart and checkout flow;
                // otherwise the authorized external URL is opened instead.
                if (string.IsNullOrEmpty(checkoutUrl))
                {
                    // When the current cart already has lines, the user is asked to confirm before
                    // continuing, and choosing Cancel stops the whole accept flow.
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

                    // The quote itself is used as the cart. IsAcceptQuote is set after Initialize,
                    // and the prepared view model is passed to the checkout screen, which returns
                    // a CheckoutResult.
                    var cartViewModel = locatorService.Construct<CartViewModel>();
                    cartViewModel.Cart = jobQuote;
                    await cartViewModel.Initialize();

                    cartViewModel.IsAcceptQuote = true;
                    var result = await navigationService.Navigate<CartViewModel, CheckoutResult>(typeof(CheckoutViewModel), cartViewModel);

                    // On a completed checkout, shows a success toast and flags the quote list for
                    // reload. On Android it waits briefly before closing this screen, then
                    // switches to the Shop tab.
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

                    cartViewModel = null;

                    return;
                }

                // If no authorized URL comes back, a data error popup is shown instead of opening
                // a page.
                var url = await websiteService.GetAuthorizedURL(checkoutUrl);

                if (url != null)
                {
                    platformService.DisplayUrl(url);
                    return;
                }

                DisplayDataErrorPopup();

                return;
            }

            if (IsOffline)
            {
                DisplayOfflinePopup();
            }
            else
            {
                // When not signed in, prompts the user to sign in before checkout, targeting the
                // Cart tab with unrestricted bill-to and ship-to selection and without reloading
                // the main view.
                await DisplayNotSignedInAlert(LocalizationConstants.Keyword.SignInBeforeCheckout.Localized(), TabIndex.Cart, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, reloadMainView: false);
            }
        }

        /// <summary>
        /// Virtual hook; the base version builds only the four information cells.
        /// </summary>
        public virtual void CreateViewModelsIfNeeded()
        {
            CreateInformationViewModelIfNeeded();
        }

        public virtual void UpdateDataSource(MvxObservableCollection<CellGroupViewModel> list)
        {
            // A new wrapper object is assigned each time, so the DataSource setter always raises a
            // change notification.
            DataSource = new ListViewGroupViewModel
            {
                SectionViewModels = list
            };
        }
    }
}
