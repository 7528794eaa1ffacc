/*
 * Runs the quote request screen for the cart passed to Prepare. Initialize reads the session and
 * website settings, then LoadCart builds the grouped Sections and fetches cart lines, wrapping
 * each line in a CartLineViewModel subscribed to CartLineUpdateHandler. Sections are rebuilt from
 * shared fields (selectedUser, the three reusable input cells and cartLineViewModels) whenever the
 * user, the quote type or the lines change. Line edits go through UpdateCartLine or
 * DeleteCartLine, and both reload the cart afterwards. SubmitQuoteAsync checks the selected user
 * and the job name, then sends a customer or sales-rep request to the quote service and moves to a
 * confirmation or details screen.
 */
using Jalnotec.Commerce.API;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Core.ViewModels.Selection;
using Jalnotec.Commerce.Utils;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// Screen model whose navigation parameter is the cart. Prepare must set Cart before
    /// LoadCartLines runs, because LoadCartLines reads Cart.Id, Cart.Status and
    /// Cart.HasInsufficientInventory without null checks.
    /// </summary>
    public class QuoteRequestViewModel :
        ViewModelBase<API.Models.Cart>
    {
        private readonly ILocatorService locatorService;
        private readonly ISessionService sessionService;
        private readonly IQuoteService quoteService;
        private readonly ICartService cartService;

        private CartSettings cartSettings;
        /// <summary>
        /// Read by LoadCartLines to decide whether lines get the per-warehouse inventory button. It
        /// stays null when Initialize returns early on SkipLoad.
        /// </summary>
        private ProductSettings productSettings;

        /// <summary>
        /// The three input cells are created once by CreateQuoteTypeViewModelIfNeeded and reused by
        /// reference in every rebuilt Sections. Because the same objects are reused, typed job
        /// names, notes and the chosen quote type survive each rebuild.
        /// </summary>
        protected RadioOptionsCellViewModel quoteTypeViewModelCell;
        protected DefaultTextCellViewModel jobNameViewModelCell;
        protected DefaultTextCellViewModel orderNotesViewModelCell;

        /// <summary>
        /// Recreated on every ReloadDataSourceAsync from selectedUser. Only the selectedUser field
        /// carries the choice between rebuilds.
        /// </summary>
        private OptionalCatalogTypeViewModel selectUserViewModel;

        private ListViewGroupViewModel sections;

        /// <summary>
        /// Replaced as a whole on each successful LoadCartLines. The previous instances are
        /// unsubscribed from CartLineUpdateHandler before they are dropped.
        /// </summary>
        private List<CartLineViewModel> cartLineViewModels;

        private API.Models.Cart cart;

        private bool noQuoteLinesFound;

        /// <summary>
        /// Set through QuoteState, whose setter also updates ContainerViewVisibility.
        /// </summary>
        private QuoteStateEnum quoteState;

        private bool containerViewVisibility;

        private MvxAsyncCommand<CartLineViewModel> deleteItemCommand;

        private List<ProductWarehouseInventoryCellViewModel> warehouseInventories;
        private bool shouldPresentWarehouseInventory;

        private MvxAsyncCommand<WarehouseInventoryViewParameters> presentWarehouseInventoryCommand;
        private ProductWarehouseInventoryViewModel productWarehouseInventoryViewModel;

        private string submitQuoteTitle;

        private MvxAsyncCommand submitQuoteCommand;

        private bool isActiveJob;
        private bool isSalesPerson;
        private string noQuotetLinesMessage;
        private string msgUserIsRequired;

        private bool jobQuoteEnabled;
        /// <summary>
        /// Kept across section rebuilds. SubmitQuoteAsync refuses to submit for a sales person
        /// while this is null.
        /// </summary>
        private CatalogTypeDto selectedUser;

        /// <summary>
        /// Shared key/value store that ViewAppearing reads for the reload flag under
        /// CoreConstants.QuoteShouldReloadKey.
        /// </summary>
        private readonly INavigationState navigationState;

        /// <summary>
        /// In this class only QuoteRequest (set in Initialize) and QuoteConfirm (set after a
        /// successful submit) are ever assigned.
        /// </summary>
        public enum QuoteStateEnum
        {
            QuoteRequest,
            QuoteConfirm,
            SelectUser,
            LineNote
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameQuoteRequest;

        public override async Task Initialize()
        {
            // Created before the SkipLoad check, so PresentWarehouseInventoryCommand always has a
            // target instance, even when loading is skipped.
            ProductWarehouseInventoryViewModel = Mvx.IoCProvider.IoCConstruct<ProductWarehouseInventoryViewModel>();
            ProductWarehouseInventoryViewModel.ParentScreenName = ScreenName;

            QuoteState = QuoteStateEnum.QuoteRequest;

            // Skipping leaves the settings null and Sections unset, and no lines are fetched.
            if (SkipLoad)
            {
                return;
            }

            HasOverflowMenu = true;

            NoQuoteLinesFound = false;

            // The session is read before LoadCart so that IsSalesPerson is already known when
            // ReloadDataSourceAsync decides whether to add the user-selection section.
            var session = await sessionService.GetCurrentSession();
            // A null session counts as not a sales person.
            IsSalesPerson = session != null && session.IsSalesPerson;

            var quoteSetting = await websiteService.GetQuoteSettingAsync();
            JobQuoteEnabled = quoteSetting != null && quoteSetting.JobQuoteEnabled;

            cartSettings = await websiteService.GetCartSettingAsync();

            // Must be loaded before LoadCart, because LoadCartLines passes productSettings to the
            // inventory-button check.
            productSettings = await websiteService.GetProductSettingsAsync();

            await LoadCart();
        }

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Reads IsSalesPerson at the moment it runs. While that flag is still false, the
            // customer wording (RequestQuote, SubmitQuote) is used.
            Title = IsSalesPerson ? LocalizationConstants.Keyword.CreateAQuote.Localized() : LocalizationConstants.Keyword.RequestQuote.Localized();

            NoQuoteLinesMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameQuoteLineNotFound,
                SiteMessageConstants.DefaultValueQuoteLineNotFound);

            msgUserIsRequired = await websiteService.GetSiteMessage(SiteMessageConstants.NameRfqUserIsRequired,
                SiteMessageConstants.DefaultValueRfqUserIsRequired);

            SubmitQuoteTitle = IsSalesPerson ? LocalizationConstants.Keyword.CreateQuote.Localized() : LocalizationConstants.Keyword.SubmitQuote.Localized();

            CancelButtonText = LocalizationConstants.Keyword.Close.Localized();
        }

        protected override string WebsitePath => "redirectto/QuoteRequestPage";

        public override void Prepare(API.Models.Cart parameter)
        {
            // Only stores the cart. Its lines are fetched separately later through cartService in
            // LoadCartLines.
            Cart = parameter;
        }

        public QuoteRequestViewModel(
            ISettingsService settingsService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            INavigationState navigationState,
            ICartLineService cartLineService,
            ICartService cartService,
            IAppConfigurationService appConfigurationService,
            IWebsiteService websiteService,
            IPlatformService platformService,
            ILocatorService locatorService,
            ISessionService sessionService,
            ILocalStorageService localStorageService,
            IQuoteService quoteService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.navigationState = navigationState;
            this.locatorService = locatorService;
            this.sessionService = sessionService;
            this.quoteService = quoteService;

            this.cartService = cartService;
        }

        /// <summary>
        /// Rebuilds Sections once before fetching lines, so the input cells can appear without
        /// products. LoadCartLines then rebuilds them again with the new lines. Exceptions are sent
        /// to tracking and are not rethrown.
        /// </summary>
        public async Task LoadCart()
        {
            DoesDataLoadingFailed = false;

            RefreshOnlineStatus();
            // The offline message reflects the network status at load time only.
            ShowOfflineMessage = IsOffline;

            Profiler.Start("QuoteRequestViewModel -> LoadCart");
            try
            {
                await ReloadDataSourceAsync();
                await LoadCartLines();
                // When the line fetch failed, emptiness is judged from Cart.CartLines instead of
                // freshly fetched lines.
                if (DoesDataLoadingFailed)
                {
                    // Example: the fetch returned null and Cart.CartLines holds 2 lines, so
                    // IsCartEmpty is false and submission stays possible.
                    NoQuoteLinesFound = IsCartEmpty;
                }
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                Profiler.Stop("QuoteRequestViewModel -> LoadCart");
            }
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));

            // Another screen can set this flag to request a fresh load when this one reappears.
            // The key is removed whether the flag is true or false, so each flag causes at most
            // one reload.
            if (navigationState.TryGetValue(CoreConstants.QuoteShouldReloadKey, out var result))
            {
                if ((bool)result)
                {
                    await LoadCart();
                }

                navigationState.Remove(CoreConstants.QuoteShouldReloadKey);
            }
        }

        /// <summary>
        /// Fetches the current cart lines, wraps each in an initialized CartLineViewModel wired to
        /// this screen, and then rebuilds Sections.
        /// </summary>
        public async Task LoadCartLines()
        {
            Profiler.Start("QuoteRequestViewModel -> LoadCartLines");
            try
            {
                var getCartLinesTask = cartService.GetCartLines();

                var cartLinesResult = await getCartLinesTask;
                // On a null result the old line view models stay in place, and only the failure
                // flag is set for LoadCart to act on.
                if (cartLinesResult?.CartLines == null)
                {
                    DoesDataLoadingFailed = true;
                    return;
                }

                // Detaching the old handlers stops discarded line view models from calling
                // UpdateCartLine on this screen.
                if (cartLineViewModels != null)
                {
                    foreach (var viewModel in cartLineViewModels)
                    {
                        viewModel.CartLineUpdateHandler -= CartLineUpdateHandler;
                    }
                }

                var newCartLineDataSource = new List<CartLineViewModel>();
                // The configuration flag chooses between the backfill message and the
                // too-many-requested message. The chosen text is handed to every line as its
                // insufficient-inventory format.
                var insufficientInventoryMessageFormat = appConfigurationService.CustomDisplayBackfillMessage
                    ? await websiteService.GetSiteMessage(SiteMessageConstants.NameCartLineBackfillMessage, SiteMessageConstants.DefaultCartLineBackfillMessage)
                    : await websiteService.GetSiteMessage(SiteMessageConstants.NameTooManyQtyRequested, SiteMessageConstants.DefaultValueTooManyQtyRequested);

                var cartLines = cartLinesResult?.CartLines;
                var shouldShowWarehouseInventoryButton = Helpers.Utils.IsInventoryPerWarehouseButtonShownAsync(productSettings);
                foreach (var cartLine in cartLines)
                {
                    // A line shows the warehouse button only when the settings allow it and the
                    // line has an availability message type other than None.
                    var showAllWarehouseButton = shouldShowWarehouseInventoryButton && cartLine.Availability.MessageType != ProductAvailabilityMessageType.None;
                    // Each line takes the status of the cart passed to Prepare, not a status from
                    // the fetch result.
                    cartLine.Status = Cart.Status;
                    var viewModel = locatorService.Construct<CartLineViewModel>();
                    viewModel.Prepare(cartLine);

                    viewModel.QuoteId = Cart.Id;
                    viewModel.InsufficientInventoryMessageFormat = insufficientInventoryMessageFormat;

                    viewModel.CartLineUpdateHandler += CartLineUpdateHandler;
                    viewModel.PresentWarehouseInventoryCommand = PresentWarehouseInventoryCommand;
                    viewModel.ShouldShowWarehouseInventoryButton = showAllWarehouseButton;

                    // Marks the cart as having insufficient inventory at the first unavailable
                    // line that can neither be back-ordered nor needs a quote. Example: line A is
                    // unavailable but CanBackOrder, so it is skipped; line B is unavailable, not
                    // back-orderable and not QuoteRequired, so the flag becomes true and later
                    // lines are no longer checked. The flag is never reset to false here.
                    if (!Cart.HasInsufficientInventory && !cartLine.CanBackOrder && !cartLine.QuoteRequired)
                    {
                        if (cartLine.Availability.MessageType.Equals(ProductAvailabilityMessageType.Unavailable))
                        {
                            Cart.HasInsufficientInventory = true;
                        }
                    }

                    // Lines are initialized one after another, in cart order, before being added.
                    await viewModel.Initialize();
                    newCartLineDataSource.Add(viewModel);
                }

                cartLineViewModels = newCartLineDataSource;
                // Zero fetched lines gives true, which makes CanSubmitForQuote false.
                NoQuoteLinesFound = cartLines == null || !(cartLines.Count > 0);

                await ReloadDataSourceAsync();

                // Reached only on the success path. The null-result and exception paths leave
                // IsLoading as it was, and UpdateCartLine and DeleteCartLine clear it themselves.
                IsLoading = false;
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                Profiler.Stop("QuoteRequestViewModel -> LoadCartLines");
            }
        }

        public Jalnotec.Commerce.API.Models.Cart Cart
        {
            get => cart;
            set
            {
                cart = value;

                RaisePropertyChanged(() => Cart);
                // CanSubmitForQuote depends on Cart, so it is re-raised here. Changing fields
                // inside the same Cart object raises nothing.
                RaisePropertyChanged(() => CanSubmitForQuote);
            }
        }

        /// <summary>
        /// Data Source
        /// </summary>
        private async Task ReloadDataSourceAsync()
        {
            // The cells must exist first, because the sections below insert them by reference. The
            // method contains no await, so it completes synchronously even when its caller does
            // not await it.
            CreateQuoteTypeViewModelIfNeeded();

            var collection = new MvxObservableCollection<CellGroupViewModel>();

            // Sales people get a leading section whose only cell opens the user picker and shows
            // the current selectedUser.
            if (isSalesPerson)
            {
                selectUserViewModel = new OptionalCatalogTypeViewModel
                {
                    Hint = LocalizationConstants.Keyword.SelectAUser.Localized(),
                    ActionLink = new MvxAsyncCommand(SelectUser),
                    Item = selectedUser,
                    HasAction = true,
                    IsTitleHighlighted = true
                };

                collection.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.CreatingQuoteFor.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        selectUserViewModel
                    }
                });
            }

            CellGroupViewModel quoteInformationSection;

            // With job quotes enabled, the section holds the sales/job radio cell. Otherwise it
            // starts empty under the Quote Information title.
            if (JobQuoteEnabled)
            {
                quoteInformationSection = new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.QuoteType.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        quoteTypeViewModelCell
                    }
                };
            }
            else
            {
                quoteInformationSection = new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.QuoteInformation.Localized(),
                    Cells = new MvxObservableCollection<object>()
                };
            }

            // The job name cell appears only while the job option is chosen. Toggling it through
            // IsActiveJob triggers a rebuild that adds or removes this cell.
            if (IsActiveJob)
            {
                quoteInformationSection.Cells.Add(jobNameViewModelCell);
            }

            collection.Add(quoteInformationSection);

            // The last section at this point is always quoteInformationSection, so the notes cell
            // always follows the quote type and job name cells.
            collection.Last().Cells.Add(orderNotesViewModelCell);

            if (cartLineViewModels != null && cartLineViewModels.Count > 0)
            {
                // Example: 3 line view models give the title "3" followed by the localized
                // Products keyword. With no lines, no product section is added.
                collection.Add(new CellGroupViewModel
                {
                    GroupTitle = $"{cartLineViewModels.Count} {LocalizationConstants.Keyword.Products.Localized()}",
                    Cells = new MvxObservableCollection<object>(cartLineViewModels)
                });
            }

            // Assigning a new group object raises Sections, so the view rebinds the whole list
            // rather than single cells.
            Sections = new ListViewGroupViewModel
            {
                SectionViewModels = collection,
            };
        }

        private async Task SelectUser()
        {
            // RemoveMyself is true when the current session is a sales person, and false when the
            // session is null.
            var parameter = new CatalogTypeSelectingParameter
            {
                CurrentItem = selectedUser,
                RemoveMyself = (await sessionService.GetCurrentSession())?.IsSalesPerson == true
            };

            var result = await navigationService.Navigate<UserSelectingViewModel, CatalogTypeSelectingParameter, CatalogTypeSelectingResult>(parameter);

            // A null result, such as a cancelled picker, keeps the previous selection. Sections
            // are rebuilt either way.
            if (result != null)
            {
                selectedUser = result.SelectionItem;
            }

            await ReloadDataSourceAsync();
        }

        private void CreateQuoteTypeViewModelIfNeeded()
        {
            if (quoteTypeViewModelCell is null)
            {
                // Sales quote (option 0) starts on and job quote (option 1) starts off, matching
                // the initial false value of IsActiveJob.
                quoteTypeViewModelCell = new RadioOptionsCellViewModel
                {
                    FirstOption = new OptionViewModel
                    {
                        IsOn = true,
                        OptionId = 0,
                        OptionName = LocalizationConstants.Keyword.SalesQuote.Localized()
                    },
                    SecondOption = new OptionViewModel
                    {
                        IsOn = false,
                        OptionId = 1,
                        OptionName = LocalizationConstants.Keyword.JobQuote.Localized()
                    },
                    HasAction = true,
                    ActionLink = new MvxCommand(ChangeQuoteType)
                };
            }

            if (jobNameViewModelCell is null)
            {
                // Starts invalid with a 100-character limit. It is only validated on submit, and
                // only while a job quote is chosen.
                jobNameViewModelCell = new DefaultTextCellViewModel
                {
                    KeyboardType = KeyboardType.Default,
                    CharactersLimit = 100,
                    Hint = LocalizationConstants.Keyword.JobName.Localized(),
                    IsValid = false
                };
            }

            if (orderNotesViewModelCell is null)
            {
                // The notes field is optional, so it starts valid. It is limited to 300
                // characters.
                orderNotesViewModelCell = new DefaultTextViewCellViewModel
                {
                    KeyboardType = KeyboardType.Default,
                    Hint = LocalizationConstants.Keyword.OrderNotes.Localized(),
                    CharactersLimit = 300,
                    IsValid = true,
                    IsEditable = true
                };
            }
        }

        private void ChangeQuoteType()
        {
            // SwitchOption runs first, so IsActiveJob is derived from the second option's state
            // after the flip.
            quoteTypeViewModelCell.SwitchOption();

            IsActiveJob = quoteTypeViewModelCell?.SecondOption?.IsOn == true;
        }

        /// <summary>
        /// Checks only the job name cell. The cell is focused and validated with the site's
        /// required message, and the result is the cell's IsValid afterwards.
        /// </summary>
        public async Task<bool> ValidateRequiredValuesAsync()
        {
            bool isRequiredDataEntered = true;

            jobNameViewModelCell.IsFocus = true;
            var jobNameNotFilledMessage = await websiteService.GetSiteMessage(SiteMessageConstants.JobNameRequiredMessage, SiteMessageConstants.DefaultJobNameRequiredMessage);
            jobNameViewModelCell.ValidateRequiredValue(jobNameNotFilledMessage);
            isRequiredDataEntered &= jobNameViewModelCell.IsValid;

            return isRequiredDataEntered;
        }

        public bool NoQuoteLinesFound
        {
            get => noQuoteLinesFound;

            set
            {
                noQuoteLinesFound = value;
                RaisePropertyChanged(() => NoQuoteLinesFound);
                // CanSubmitForQuote depends on this flag, so it is raised together with it.
                RaisePropertyChanged(() => CanSubmitForQuote);
            }
        }

        private async void CartLineUpdateHandler(object sender, EventArgs e)
        {
            // Senders that are not a CartLine are ignored.
            if (sender is CartLine)
            {
                await UpdateCartLine(sender as CartLine);
            }
        }

        public ListViewGroupViewModel Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public QuoteStateEnum QuoteState
        {
            get => quoteState;

            set
            {
                quoteState = value;

                // Only the QuoteConfirm state makes the container view visible. Every other state
                // hides it.
                ContainerViewVisibility = quoteState == QuoteStateEnum.QuoteConfirm;

                RaisePropertyChanged(() => QuoteState);
            }
        }

        public bool ContainerViewVisibility
        {
            get => containerViewVisibility;
            set
            {

                containerViewVisibility = value;
                RaisePropertyChanged(() => ContainerViewVisibility);
            }
        }

        public MvxAsyncCommand<CartLineViewModel> DeleteItemCommand
        {
            get
            {
                // Created lazily on first access and reused afterwards, unless a new command is
                // assigned through the setter.
                deleteItemCommand = deleteItemCommand ?? new MvxAsyncCommand<CartLineViewModel>(DeleteItem);
                return deleteItemCommand;
            }
            set
            {
                deleteItemCommand = value;
                RaisePropertyChanged(() => DeleteItemCommand);
            }
        }

        public List<ProductWarehouseInventoryCellViewModel> WarehouseInventories
        {
            get => warehouseInventories;
            set
            {
                warehouseInventories = value;
                RaisePropertyChanged(() => WarehouseInventories);
            }
        }

        public bool ShouldPresentWarehouseInventory
        {
            get => shouldPresentWarehouseInventory;
            set
            {
                shouldPresentWarehouseInventory = value;
                RaisePropertyChanged(() => ShouldPresentWarehouseInventory);
            }
        }

        public MvxAsyncCommand<WarehouseInventoryViewParameters> PresentWarehouseInventoryCommand
        {
            get
            {
                // The delegate binds to the ProductWarehouseInventoryViewModel instance present at
                // first access. Assigning a different instance later does not change this command.
                presentWarehouseInventoryCommand = presentWarehouseInventoryCommand ?? new MvxAsyncCommand<WarehouseInventoryViewParameters>(ProductWarehouseInventoryViewModel.PresentWarehouseInventory);
                return presentWarehouseInventoryCommand;
            }
        }

        public ProductWarehouseInventoryViewModel ProductWarehouseInventoryViewModel
        {
            get => productWarehouseInventoryViewModel;
            set
            {
                productWarehouseInventoryViewModel = value;
                RaisePropertyChanged(() => ProductWarehouseInventoryViewModel);
            }
        }

        /// <summary>
        /// Used only when the line fetch failed. A null cart, null lines or zero lines all count as
        /// empty.
        /// </summary>
        private bool IsCartEmpty => Cart?.CartLines == null || Cart.CartLines.Count == 0;

        /// <summary>
        /// Example: a cart that can request a quote, is not awaiting approval and has lines gives
        /// true. The same cart with NoQuoteLinesFound true gives false.
        /// </summary>
        public bool CanSubmitForQuote => Cart != null
                                          && Cart.CanRequestQuote
                                          && !Cart.IsAwaitingApproval
                                          && !NoQuoteLinesFound;

        public async Task UpdateCartLine(CartLine cartLine)
        {
            IsLoading = true;

            // A positive quantity updates the line. Zero or a negative quantity deletes it
            // instead.
            if (cartLine.QtyOrdered > 0)
            {
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventUpdateCartLine, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyOrderNumber, cart?.OrderNumber)
                    .WithProperty(AnalyticsConstants.EventPropertyProductNumber, cartLine?.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber)));

                var updatedCartLine = await cartLineService.UpdateCartLine(cartLine);

                if (updatedCartLine != null && updatedCartLine.IsQtyAdjusted)
                {
                    var adjustmentMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartQuantityAdjusted, SiteMessageConstants.DefaultValueAddToCartQuantityAdjusted);
                    // The alert call is not awaited, so LoadCart runs without waiting on it.
                    platformService.DisplayAlertAsync(string.Empty, adjustmentMessage, LocalizationConstants.Keyword.OK.Localized());
                }

                await LoadCart();
            }

            else
            {
                await DeleteCartLine(cartLine);
            }

            // Runs after both branches. On the delete branch, DeleteCartLine has already cleared
            // IsLoading.
            IsLoading = false;
        }

        private async Task DeleteItem(CartLineViewModel cartLineViewModel)
        {
            // Deletes the line held by the swiped or tapped row's view model.
            await DeleteCartLine(cartLineViewModel.CartLine);
        }

        public async Task DeleteCartLine(CartLine cartLine)
        {
            IsLoading = true;

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventRemoveCartLine, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyOrderNumber, cart?.OrderNumber)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, cartLine?.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber)));

            bool resultSuccess = await cartLineService.DeleteCartLine(cartLine);

            // On success, IsLoading is cleared after LoadCart. On failure it is
            // cleared here after the error popup.
            if (resultSuccess)
            {
                await LoadCart();
                IsLoading = false;
            }
            else
            {
                DisplayDataErrorPopup();
                IsLoading = false;
            }
        }

        public async Task CloseAfterOrder()
        {
            await navigationService.Close(this);
        }

        private async Task SubmitQuoteAsync()
        {
            // The checks run in order: a missing user for a sales person shows a toast, an
            // unsubmittable cart returns silently, and an active job quote must then pass job name
            // validation.
            if (isSalesPerson && selectedUser == null)
            {
                platformService.DisplayToast(msgUserIsRequired);
                return;
            }

            if (!CanSubmitForQuote)
            {
                return;
            }

            if (isActiveJob)
            {
                // Trimming first means a job name made only of whitespace is validated as empty.
                jobNameViewModelCell.Value = jobNameViewModelCell.Value?.Trim();

                if (!await ValidateRequiredValuesAsync())
                {
                    return;
                }
            }

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventStartQuote, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyCartId, cart?.Id));

            Profiler.Start("SubmitQuoteAsync -> SaveQuote");
            try
            {
                IsLoading = true;

                QuoteDto newQuote;
                // Sales people send a parameter type that also carries the selected user's Id.
                // Both parameter types use the literal QuoteId "current".
                if (isSalesPerson)
                {
                    var parameters = new SalesRepRequesteAQuoteParameters
                    {
                        QuoteId = "current",
                        IsJobQuote = isActiveJob,
                        JobName = jobNameViewModelCell?.Value,
                        Note = orderNotesViewModelCell?.Value,
                        UserId = selectedUser?.Id
                    };

                    newQuote = await quoteService.RequestQuote(parameters);
                }
                else
                {
                    var parameters = new RequesteAQuoteParameters
                    {
                        QuoteId = "current",
                        IsJobQuote = isActiveJob,
                        JobName = jobNameViewModelCell?.Value,
                        Note = orderNotesViewModelCell?.Value
                    };

                    newQuote = await quoteService.RequestQuote(parameters);
                }

                if (newQuote != null)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                    // On iOS this screen closes before the next one opens. On other platforms it
                    // stays in the stack and is switched to the confirm state.
                    if (deviceService.IsIOS)
                    {
                        await navigationService.Close(this);
                    }

                    if (IsSalesPerson)
                    {
                        await navigationService.Navigate<QuoteDetailsRequestedViewModel, QuoteDto>(newQuote);
                    }
                    else
                    {
                        await navigationService.Navigate<QuoteRequestConfirmationViewModel, QuoteDto>(newQuote);
                    }

                    // Setting QuoteConfirm makes ContainerViewVisibility true.
                    QuoteState = QuoteStateEnum.QuoteConfirm;
                }
                else
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
                }

                // The finally block still runs after this return, so IsLoading is cleared on
                // success, on a null result and on exceptions alike.
                return;
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                IsLoading = false;
                Profiler.Stop("SubmitQuoteAsync -> SaveQuote");
            }
        }

        /// <summary>
        /// Builds a new T and copies into it, by name, each public instance property readable on
        /// TBase that T also has as writable. Values are assigned as they are, so reference-type
        /// values are shared between the two objects.
        /// </summary>
        private T CastTo<TBase, T>(TBase tBase) where T : TBase, new()
        {
            var t = new T();
            var baseProperties = typeof(TBase).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
            foreach (var propertyInfoApiBase in baseProperties)
            {
                var propertyInfoDerived = typeof(T).GetProperty(propertyInfoApiBase.Name);
                if (propertyInfoDerived != null && propertyInfoDerived.CanWrite)
                {
                    propertyInfoDerived.SetValue(t, propertyInfoApiBase.GetValue(tBase, null), null);
                }
            }

            return t;
        }

        public string SubmitQuoteTitle
        {
            get => submitQuoteTitle;
            set
            {
                submitQuoteTitle = value;
                RaisePropertyChanged(() => SubmitQuoteTitle);
            }
        }

        public MvxAsyncCommand SubmitQuoteCommand
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                submitQuoteCommand = submitQuoteCommand ?? new MvxAsyncCommand(SubmitQuoteAsync);
                return submitQuoteCommand;
            }
        }

        protected override void Cancel()
        {
            // The close call is not awaited.
            navigationService.Close(this);
        }

        public bool IsActiveJob
        {
            get => isActiveJob;

            set
            {
                isActiveJob = value;
                // The rebuild adds or removes the job name cell. Since ReloadDataSourceAsync has
                // no await, it finishes before IsActiveJob is raised.
                ReloadDataSourceAsync();
                RaisePropertyChanged(() => IsActiveJob);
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

        public string NoQuoteLinesMessage
        {
            get => noQuotetLinesMessage;
            set
            {
                noQuotetLinesMessage = value;
                RaisePropertyChanged(() => NoQuoteLinesMessage);
            }
        }

        public bool JobQuoteEnabled
        {
            get => jobQuoteEnabled;
            set
            {
                jobQuoteEnabled = value;
                RaisePropertyChanged(() => JobQuoteEnabled);
            }
        }
    }
}
