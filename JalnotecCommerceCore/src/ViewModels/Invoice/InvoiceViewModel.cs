/*
 * Pages through invoices from the invoice service into the inherited model list, with filtering,
 * sorting and an overflow menu. Initialize builds the search bar and loads page 1; LoadMore loads
 * the current page again through LoadInvoice, and ReloadInvoice clears the list and starts over
 * from page 1. Every request uses one shared InvoiceQueryParameters object, which the filter page
 * may replace and the sort menu changes. The search bar mirrors this state: filter and sort
 * availability, a badge when filters differ from their defaults, and a hint showing the hit count.
 * Another screen can request a reload on return by setting a flag in the navigation state.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Attributes;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    public class InvoiceViewModel : PagingViewModelBase<API.Models.Invoice, InvoiceItemViewModel>
    {
        private readonly ILocatorService locatorService;
        private readonly INavigationState navigationState;
        private readonly IInvoiceService invoiceService;
        /// <summary>
        /// Created on the first ShowSortMenu call and released in ViewDestroy; its two event
        /// handlers are attached only when it is created.
        /// </summary>
        private SortToolMenu<InvoiceSortOrder> sortToolMenu;
        /// <summary>
        /// Built lazily by InvoiceParameters and reused for every page, with only Page updated per
        /// request until the filter page supplies a replacement.
        /// </summary>
        private InvoiceQueryParameters invoiceParameters;
        private string notFoundInfoText;
        private MvxCommand<InvoiceItemViewModel> selectInvoiceCommand;
        private SearchBarViewModel searchBarViewModel;
        private bool filteringEnabled;
        private bool hasFiltered;
        private MvxCommand selectFilterCommand;
        private MvxCommand<object> sortCommand;
        private InvoiceSortOrder currentSortOrder;

        protected override string ScreenName => AnalyticsConstants.ScreenNameInvoices;

        public MvxAsyncCommand<InvoiceItemViewModel> InvoiceAppearingCommand { get; private set; }

        public InvoiceQueryParameters InvoiceParameters
        {
            get
            {
                // Built on first read from the current page, the page size, the current sort order
                // and a customer sequence of "-1", which SelectFilter treats as the unfiltered
                // value.
                if (this.invoiceParameters == null)
                {
                    this.invoiceParameters = new InvoiceQueryParameters
                    {
                        Page = this.CurrentPage,
                        PageSize = DefaultPageSize,
                        Sort = SortOrderAttribute.GetSortOrderValue(this.CurrentSortOrder),
                        CustomerSequence = "-1"
                    };
                }

                return this.invoiceParameters;
            }

            set => this.invoiceParameters = value;
        }

        public string NotFoundInfoText
        {
            get => this.notFoundInfoText;

            set
            {
                this.notFoundInfoText = value;
                this.RaisePropertyChanged(() => this.NotFoundInfoText);
            }
        }

        public MvxCommand<InvoiceItemViewModel> SelectInvoiceCommand =>
            this.selectInvoiceCommand = this.selectInvoiceCommand ?? new MvxCommand<InvoiceItemViewModel>(this.SelectInvoice);

        public SearchBarViewModel SearchBarViewModel
        {
            get => this.searchBarViewModel;

            set
            {
                this.searchBarViewModel = value;
                this.RaisePropertyChanged(() => this.SearchBarViewModel);
            }
        }

        /// <summary>
        /// Also updates the search bar when one exists; before SetupSearchBarViewModel runs, only
        /// the field changes.
        /// </summary>
        protected virtual bool FilteringEnabled
        {
            get => this.filteringEnabled;

            set
            {
                this.filteringEnabled = value;

                if (this.SearchBarViewModel != null)
                {
                    this.SearchBarViewModel.FilteringEnabled = value;
                }
            }
        }

        /// <summary>
        /// Drives the filter badge on the search bar, following the same null rule as
        /// FilteringEnabled.
        /// </summary>
        protected virtual bool HasFiltered
        {
            get => this.hasFiltered;

            set
            {
                this.hasFiltered = value;

                if (this.SearchBarViewModel != null)
                {
                    this.SearchBarViewModel.ShowBadge = this.hasFiltered;
                }
            }
        }

        public MvxCommand SelectFilterCommand =>
            this.selectFilterCommand = this.selectFilterCommand ?? new MvxCommand(this.SelectFilter);

        public MvxCommand<object> SortCommand =>
            this.sortCommand = this.sortCommand ?? new MvxCommand<object>(this.ShowSortMenu);

        public InvoiceSortOrder CurrentSortOrder
        {
            get => this.currentSortOrder;

            set
            {
                // Selecting the order that is already current does nothing: no tracking event and
                // no reload.
                if (this.currentSortOrder != value)
                {
                    this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSort, AnalyticsConstants.ScreenNameSortSelection)
                                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, this.ScreenName)
                                .WithProperty(AnalyticsConstants.EventPropertySortOption, SortOrderAttribute.GetSortOrderValue(value)));

                    this.currentSortOrder = value;
                    // Writes to the field directly, so it requires InvoiceParameters to have been
                    // built already, which happens during Initialize's first load.
                    this.invoiceParameters.Sort = SortOrderAttribute.GetSortOrderValue(this.currentSortOrder);
                    // Restarts from page 1 using the new sort order.
                    this.ReloadInvoice();
                }
            }
        }
        public InvoiceViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ILocatorService locatorService, INavigationState navigationState, ICartLineService cartLineService, ILocalStorageService localStorageService, IInvoiceService invoiceService, ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.locatorService = locatorService;
            this.navigationState = navigationState;
            this.invoiceService = invoiceService;
            this.InvoiceAppearingCommand = this.CreateModelAppearingCommand();
        }

        public override async System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();
            // IsLoading is set before anything else so the screen shows loading from the start;
            // the search bar is built before HasFiltered so the badge reset reaches it.
            this.IsLoading = true;
            this.HasOverflowMenu = true;
            this.NoSearchResultsFound = true;
            this.SetupSearchBarViewModel();
            this.HasFiltered = false;
            await this.ReloadInvoice();

            // If the model list is still null after the first load and the device is offline, the
            // offline message is shown.
            if (this.ModelList == null && this.IsOffline)
            {
                this.ShowOfflineMessage = true;
            }
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));

            // The flag is removed whether it was true or false, so one reload request causes at
            // most one reload.
            if (this.navigationState.TryGetValue(CoreConstants.InvoiceShouldReloadKey, out var reloadObj))
            {
                if ((bool)reloadObj)
                {
                    await this.ReloadInvoice();
                }

                this.navigationState.Remove(CoreConstants.InvoiceShouldReloadKey);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Detaching the handlers before base teardown stops the menu from keeping a reference
            // to this view model; the next ShowSortMenu call builds a fresh menu.
            if (this.sortToolMenu != null)
            {
                this.sortToolMenu.SortSelected -= this.SortToolMenuSelected;
                this.sortToolMenu.OnDismissHandler -= this.OnCancelSort;
                this.sortToolMenu = null;
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override string WebsitePath => "redirectto/InvoicesPage";

        protected override async Task LoadMore()
        {
            await this.LoadInvoice();
        }

        private async Task ReloadInvoice()
        {
            // Clears the current items and resets to page 1 before loading, so the list is rebuilt
            // instead of appended to.
            this.ModelList?.Clear();
            this.CurrentPage = 1;
            await this.LoadInvoice();
        }

        private async Task LoadInvoice()
        {
            // Page 1 shows the full loading state; later pages show only the bottom spinner.
            if (this.CurrentPage == 1)
            {
                this.IsLoading = true;
            }
            else
            {
                this.ShowBottomLoadingSpinner = true;
            }

            try
            {
                // Page is written on every call because the parameters object is shared across all
                // pages.
                this.InvoiceParameters.Page = this.CurrentPage;
                var result = await this.invoiceService.GetInvoices(this.InvoiceParameters);
                // A null result or invoice list shows the error popup; only on page 1 while
                // offline does it also show the offline message, disable filtering and mark no
                // results.
                if (result?.Invoices != null)
                {                    
                    this.UpdateModelList(await this.ConvertToViewModels(result.Invoices), result.Pagination);
                    // Filtering is enabled once any page loads successfully.
                    this.FilteringEnabled = true;
                }
                else
                {
                    this.DisplayDataErrorPopup();
                    if (this.CurrentPage == 1 && this.IsOffline)
                    {
                        this.ShowOfflineMessage = true;
                        this.FilteringEnabled = false;
                        this.NoSearchResultsFound = true;
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Any exception is tracked and shows the error popup; the finally block still
                // clears the loading state.
                this.trackingService.TrackException(ex);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                this.ClearLoadingSpinners();
                this.IsLoading = false;

                if (this.SearchBarViewModel != null)
                {
                    // Sorting is offered only when there are results. The hint uses the singular
                    // word when HitCount is 0 or 1 and the plural otherwise: 1 gives "1 " plus the
                    // Invoice text, and 12 gives "12 " plus the Invoices text. With no results,
                    // the hint is empty.
                    this.SearchBarViewModel.SortingEnabled = !this.NoSearchResultsFound;
                    this.SearchBarViewModel.SearchHint = this.NoSearchResultsFound ? string.Empty : $"{this.HitCount} {(this.HitCount <= 1 ? LocalizationConstants.Keyword.Invoice.Localized() : LocalizationConstants.Keyword.Invoices.Localized())}";
                }
            }
        }

        private async Task<List<InvoiceItemViewModel>> ConvertToViewModels(IList<API.Models.Invoice> dataSource)
        {
            var viewModels = new List<InvoiceItemViewModel>();

            // Invoices are converted one at a time, in order; any item the locator does not
            // construct (null) is skipped, so the list can be shorter than the page.
            foreach (var invoice in dataSource)
            {
                var viewModel = await this.ConvertToViewModel(invoice);
                if (viewModel != null)
                {
                    viewModels.Add(viewModel);
                }
            }

            return viewModels;
        }

        private async Task<InvoiceItemViewModel> ConvertToViewModel(API.Models.Invoice item)
        {
            // Each item view model is resolved from the locator service and prepared only when
            // construction returned an instance.
            var invoiceItemViewModel = this.locatorService.Construct<InvoiceItemViewModel>();
            invoiceItemViewModel?.Prepare(item);

            return invoiceItemViewModel;
        }

        public void SelectInvoice(InvoiceItemViewModel itemViewModel)
        {
            // Opens the detail screen with the invoice held by the tapped item.
            this.navigationService.Navigate<InvoiceDetailViewModel, API.Models.Invoice>(itemViewModel.Invoice);
        }

        protected virtual void SetupSearchBarViewModel()
        {
            // Filtering and sorting both start disabled with an empty hint; LoadInvoice and
            // ReloadLocalization update them later.
            this.SearchBarViewModel = new SearchBarViewModel
            {
                FilterCommand = this.SelectFilterCommand,
                SortCommand = this.SortCommand,
                OverflowCommand = this.OverflowMenuCommand,
                FilteringEnabled = false,
                SortingEnabled = false,
                SearchHint = string.Empty
            };
        }

        /// <summary>
        /// Goes to the Filter page
        /// </summary>
        private async void SelectFilter()
        {
            // The filter page receives the current parameters and returns a new set; when it
            // returns null, nothing changes.
            var result = await this.navigationService.Navigate<InvoiceFilterViewModel, InvoiceFilterParameter, InvoiceFilterParameter>(
                new InvoiceFilterParameter
                {
                    InvoiceParameters = this.InvoiceParameters
                });

            if (result != null)
            {
                this.InvoiceParameters = result.InvoiceParameters;
                // HasFiltered is false only when every filter is at its default: no invoice, PO or
                // order number, a customer sequence of "-1", ShowOpenOnly off and no dates. For
                // example, setting only FromDate makes it true and shows the badge.
                this.HasFiltered =
                    !(string.IsNullOrEmpty(this.invoiceParameters.InvoiceNumber) &&
                     string.IsNullOrEmpty(this.invoiceParameters.PoNumber) &&
                     string.IsNullOrEmpty(this.invoiceParameters.OrderNumber) &&
                     this.invoiceParameters.CustomerSequence.Equals("-1") &&
                     !this.invoiceParameters.ShowOpenOnly &&
                     !this.invoiceParameters.FromDate.HasValue &&
                     !this.invoiceParameters.ToDate.HasValue);
            }
        }

        private void ShowSortMenu(object sender)
        {
            // Built once so that reopening the menu does not attach the event handlers again;
            // InvoiceDateDescending is passed to the menu's constructor.
            if (this.sortToolMenu == null)
            {
                this.sortToolMenu = new SortToolMenu<InvoiceSortOrder>(InvoiceSortOrder.InvoiceDateDescending)
                {
                    Title = LocalizationConstants.Keyword.SortBy.Localized()
                };
                this.sortToolMenu.SortSelected += this.SortToolMenuSelected;
                this.sortToolMenu.OnDismissHandler += this.OnCancelSort;
            }

            // Each opening of the menu is tracked as a view of the sort-selection screen, tagged
            // with this screen's name.
            var e = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, AnalyticsConstants.ScreenNameSortSelection)
                           .WithProperty(AnalyticsConstants.EventPropertyReferenceType, this.ScreenName);
            this.trackingService.TrackEvent(e);

            this.platformService.DisplayToolMenu(this.sortToolMenu, sender);
        }

        private void OnCancelSort()
        {
            // Runs when the menu is dismissed and records a cancel-sort event for this screen.
            var e = new AnalyticsEvent(AnalyticsConstants.EventCancelSort, AnalyticsConstants.ScreenNameSortSelection)
                           .WithProperty(AnalyticsConstants.EventPropertyReferenceType, this.ScreenName);
            this.trackingService.TrackEvent(e);
        }

        private void SortToolMenuSelected(object sender, InvoiceSortOrder? e)
        {
            // A null selection is ignored; otherwise CurrentSortOrder's setter handles tracking
            // and reloading, but only when the order has changed.
            if (e != null)
            {
                this.CurrentSortOrder = e.Value;
            }
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var overflowMenu = base.GetOverflowToolMenu();
            // Replaces any items the base menu had with a single View on Website entry.
            overflowMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = this.ViewOnWebsite
                }
            };

            return overflowMenu;
        }

        /// <summary>
        /// This is async void: Title is set immediately, while the no-results text and the search
        /// bar refresh come after the site-message lookup, possibly off the calling context because
        /// of ConfigureAwait(false).
        /// </summary>
        protected override async void ReloadLocalization()
        {
            this.Title = LocalizationConstants.Keyword.InvoiceHistory.Localized();
            var noResultsInfoText =
                await this.websiteService.GetSiteMessage(
                    SiteMessageConstants.NameInvoiceNoResultsMessage,
                    SiteMessageConstants.DefaultInvoiceNoResultsMessage).ConfigureAwait(false);
            this.NotFoundInfoText = noResultsInfoText;

            if (this.SearchBarViewModel != null)
            {
                // Refreshes the search bar's title and hint in the new language, using the same
                // sorting and hint rules as LoadInvoice.
                this.SearchBarViewModel.Title = this.Title;
                this.SearchBarViewModel.SortingEnabled = !this.NoSearchResultsFound;
                this.SearchBarViewModel.SearchHint = this.NoSearchResultsFound ? string.Empty : $"{this.HitCount} {(this.HitCount <= 1 ? LocalizationConstants.Keyword.Invoice.Localized() : LocalizationConstants.Keyword.Invoices.Localized())}";
            }
        }
    }
}
