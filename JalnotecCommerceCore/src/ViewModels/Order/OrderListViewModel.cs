/*
 * Drives a paged order list screen: it fetches orders from the order service using the current
 * sort, status filter ids, search text and optional VMI location, and hands each page to the base
 * list through UpdateModelList. Setting CurrentSortOrder or CurrentSearchText resets to page 1 and
 * reloads, while LoadMore reuses the parameters saved by the previous request. Initialize builds
 * the search bar and wires its search, sort, filter and overflow commands, then loads order
 * settings and the first page. The filter screen's chosen ids are read back from orderService when
 * that screen closes. Sort, search, screen-view and search-result analytics are tracked along the
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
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
using MvvmCross.Navigation.EventArguments;

namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    /// <summary>
    /// Screen state lives in private fields that LoadOrders and SaveCurrentParameters write
    /// directly, so those writes skip the reloading property setters.
    /// </summary>
    public class OrderListViewModel : OrderViewModelBase<OrderListParameter>
    {
        /// <summary>
        /// Built once, on the first sort button press, and then reused; its initial selection is
        /// the sort order in effect at that moment.
        /// </summary>
        private SortToolMenu<OrderSortOrder> sortToolMenu;
        private string noOrdersFoundInfoText;
        /// <summary>
        /// Set by ReorderAllProducts and exposed to the base class through CurrentOrder.
        /// </summary>
        private API.Models.Order currentOrder;
        private MvxCommand<object> sortButtonCommand;
        private OrderSortOrder currentSortOrder;
        
        private string currentSearchText;
        private VmiLocationModel vmiLocation;
        private MvxCommand<API.Models.Order> selectOrderCommand;
        private MvxAsyncCommand<int> reorderAllProductsCommand;
        private MvxCommand selectFilterCommand;
        /// <summary>
        /// Filter ids used by the last request; FiltersChanged compares new ids against this list
        /// to decide whether to restart at page 1.
        /// </summary>
        private List<string> selectedFilterValueIds;
        private int selectedFiltersCount;
        private string searchHintText;

        public string NoOrdersFoundInfoText
        {
            get => noOrdersFoundInfoText;
            set
            {
                noOrdersFoundInfoText = value;
                RaisePropertyChanged(() => NoOrdersFoundInfoText);
            }
        }

        protected override API.Models.Order CurrentOrder => currentOrder;

        public MvxCommand<object> SortButtonCommand =>
            sortButtonCommand ?? (sortButtonCommand = new MvxCommand<object>(SortButtonPressed));

        public OrderSortOrder CurrentSortOrder
        {
            get => currentSortOrder;
            set
            {
                // Skipping equal values avoids a redundant reload and a duplicate sort analytics
                // event.
                if (currentSortOrder == value)
                {
                    return;
                }

                currentSortOrder = value;
                // The page is reset before loading so a new sort starts from the first page;
                // LoadOrders is not awaited, so the event below is tracked while the request is
                // still running.
                CurrentPage = 1;
                LoadOrders();
                var sortOrder = SortOrderAttribute.GetSortOrderValue(currentSortOrder);
                var analyticsEvent =
                    new AnalyticsEvent(AnalyticsConstants.EventSort, AnalyticsConstants.ScreenNameSortSelection)
                        .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName)
                        .WithProperty(AnalyticsConstants.EventPropertySortOption, sortOrder);
                trackingService.TrackEvent(analyticsEvent);
            }
        }

        public string CurrentSearchText
        {
            get => currentSearchText;
            set
            {
                // Same guard as the sort setter: an unchanged query neither reloads nor tracks a
                // search event.
                if (currentSearchText == value)
                {
                    return;
                }

                currentSearchText = value;
                CurrentPage = 1;
                LoadOrders();
                var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventSearchOrders, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertySearchTerm, currentSearchText);
                trackingService.TrackEvent(analyticsEvent);
            }
        }

        public API.Models.VmiLocationModel VmiLocation
        {
            get => vmiLocation;
            set
            {
                vmiLocation = value;
                RaisePropertyChanged(() => VmiLocation);
            }
        }

        public MvxCommand<API.Models.Order> SelectOrderCommand =>
            selectOrderCommand ?? (selectOrderCommand = new MvxCommand<API.Models.Order>(SelectOrder));

        public MvxAsyncCommand<int> ReorderAllProductsCommand =>
            reorderAllProductsCommand ?? (reorderAllProductsCommand = new MvxAsyncCommand<int>(ReorderAllProducts));

        public MvxCommand SelectFilterCommand =>
            selectFilterCommand ?? (selectFilterCommand = new MvxCommand(SelectFilter));

        public List<string> SelectedFilterValueIds
        {
            get => selectedFilterValueIds;
            set
            {
                selectedFilterValueIds = value;
                RaisePropertyChanged(() => SelectedFilterValueIds);
            }
        }

        public int SelectedFiltersCount
        {
            get => selectedFiltersCount;
            set
            {
                selectedFiltersCount = value;
                RaisePropertyChanged(() => SelectedFiltersCount);
                // The search bar is null until Initialize creates it, so the badge count is
                // mirrored only once it exists.
                if (SearchBarViewModel != null)
                {
                    SearchBarViewModel.FiltersCount = value;
                }
            }
        }

        public string SearchHintText
        {
            get => searchHintText;
            set
            {
                searchHintText = value;
                RaisePropertyChanged(() => SearchHintText);
            }
        }

        public API.Models.OrderSettings OrderSettings
        {
            get => orderSettings;
            set
            {
                orderSettings = value;
                RaisePropertyChanged(() => OrderSettings);
            }
        }

        private API.Models.OrderSettings orderSettings;

        private SearchBarViewModel searchBarViewModel;

        public SearchBarViewModel SearchBarViewModel
        {
            get => searchBarViewModel;
            set
            {
                searchBarViewModel = value;
                RaisePropertyChanged(() => SearchBarViewModel);
            }
        }

        /// <summary>
        /// Created in the constructor from the base class factory, so it is available before
        /// Initialize runs.
        /// </summary>
        public MvxAsyncCommand<API.Models.Order> OrderAppearingCommand { get; private set; }

        protected override string ScreenName => AnalyticsConstants.ScreenNameOrders;
        protected override string WebsitePath { get; } = "redirectto/OrdersPage";

        public OrderListViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            IHapticFeedbackService hapticFeedbackService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ICartService cartService,
            ILocalStorageService localStorageService,
            IOrderService orderService,
            ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService,
                hapticFeedbackService, networkService, platformService, navigationService, cartLineService, cartService,
                localStorageService, orderService, settingsService)
        {
            OrderAppearingCommand = CreateModelAppearingCommand();
        }

        /// <summary>
        /// VmiLocation taken here limits every later request to VMI orders for that location.
        /// </summary>
        public override void Prepare(OrderListParameter parameter)
        {
            VmiLocation = parameter.VmiLocation;
        }

        public override async Task Initialize()
        {
            // The backing field is set directly, so the setter's reload and analytics do not fire
            // during setup.
            currentSortOrder = default;
            // Clears the shared selection on orderService, which UpdateFiltersHandler later reads
            // as the chosen filters.
            orderService.SelectedFilterValueIds = new List<string>();
            HasOverflowMenu = true;
            // Created before the first load, so SelectedFiltersCount and ReloadLocalization have a
            // search bar to update.
            SearchBarViewModel = new SearchBarViewModel
            {
                SearchCommand = new MvxAsyncCommand<string>(OnSearch),
                SortCommand = SortButtonCommand,
                FilterCommand = SelectFilterCommand,
                OverflowCommand = OverflowMenuCommand,
                FilteringEnabled = true,
                SortingEnabled = true,
            };

            await base.Initialize();

            var settings = await settingsService.GetSettingsAsync();
            // Missing settings leave OrderSettings null, and LoadOrders then skips the per-order
            // number flags and labels.
            OrderSettings = settings?.SettingsCollection?.OrderSettings;

            // On this first call SelectedFilterValueIds is still null, so FiltersChanged(null)
            // returns false and the page number is left as it is.
            await LoadOrders();
            ReloadLocalization();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The search bar subscription is dropped only when the view is finishing; the
            // AfterClose handler below is removed in every case.
            if (viewFinishing)
            {
                searchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;
            }

            navigationService.AfterClose -= UpdateFiltersHandler;
            base.ViewDestroy(viewFinishing);
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // Removing before adding keeps a single subscription when ViewCreated runs more than
            // once.
            SearchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;
            SearchBarViewModel.OnSearchQueryChanged += OnSearchQueryChanged;
        }

        protected override void ReloadLocalization()
        {
            Title = LocalizationConstants.Keyword.Orders.Localized();
            NoOrdersFoundInfoText = LocalizationConstants.Keyword.NoOrdersFound.Localized();

            // Guarded because this can run while SearchBarViewModel is still null.
            if (SearchBarViewModel != null)
            {
                SearchBarViewModel.Title = Title;
                SearchBarViewModel.SearchHint = LocalizationConstants.Keyword.Search.Localized();
            }
        }

        /// <summary>
        /// Passing the saved filter list back in makes FiltersChanged compare the list with itself
        /// and return false, so the page number is kept and the next page matches earlier ones.
        /// </summary>
        protected override async Task LoadMore()
        {
            await LoadOrders(currentSortOrder, SelectedFilterValueIds, currentSearchText);
        }

        private void OnSearchQueryChanged(object sender, string searchText)
        {
            // The returned task is not awaited; the reload happens inside the CurrentSearchText
            // setter.
            OnSearch(searchText);
        }

        protected virtual async Task OnSearch(string searchQuery)
        {
            CurrentSearchText = searchQuery;
        }

        private async Task LoadOrders()
        {
            await LoadOrders(currentSortOrder, SelectedFilterValueIds, currentSearchText);
        }

        /// <summary>
        /// Shared loader for first pages and later pages; it never throws, because exceptions are
        /// tracked and the spinners are cleared in finally.
        /// </summary>
        private async Task LoadOrders(OrderSortOrder sortOrder, List<string> filterAttributes = null,
            string searchText = null)
        {
            var resultsCount = 0;
            var apiCallIsSuccessful = false;

            try
            {
                // A changed filter set forces page 1; for example, a saved list of ["A"] and a new
                // list of ["A","B"] gives true, because "B" is not in the saved list.
                if (FiltersChanged(filterAttributes))
                {
                    CurrentPage = 1;
                }

                // A first page shows the full loading state and clears the no-results flag; later
                // pages show only the bottom spinner.
                if (CurrentPage == 1)
                {
                    IsLoading = true;
                    NoSearchResultsFound = false;
                }
                else
                {
                    ShowBottomLoadingSpinner = true;
                }

                // Saved before the request so that LoadMore and the next FiltersChanged call see
                // these values; a null filter list leaves the saved filters untouched.
                SaveCurrentParameters(sortOrder, filterAttributes, searchText);

                // One chosen sort may expand into several request sort orders; each is mapped to
                // its attribute value and the values are joined with commas into one string.
                var sort = string.Join(",",
                    orderService.GetOrderListForRequest(sortOrder).Select(o => SortOrderAttribute.GetSortOrderValue(o)));

                var parameters = new OrdersQueryParameters
                {
                    Page = CurrentPage,
                    Sort = sort,
                    Search = searchText,
                    Status = filterAttributes
                };

                // A VMI location switches the query to VMI-only orders for that location id.
                if (VmiLocation != null)
                {
                    parameters.VmiOrdersOnly = true;
                    parameters.VmiLocationId = VmiLocation.Id;
                }

                var result = await orderService.GetOrders(parameters);
                // A null result or a null Orders list is treated as a failed load.
                if (result?.Orders != null)
                {
                    if (OrderSettings != null)
                    {
                        foreach (var order in result?.Orders)
                        {
                            // The web order number is shown only when the setting allows it and an
                            // ERP number is also present.
                            order.ShowWebOrderNumber = OrderSettings.ShowWebOrderNumber &&
                                                       !string.IsNullOrEmpty(order.ErpOrderNumber);
                            order.ShowPoNumber = OrderSettings.ShowPoNumber;

                            order.OrderNumberLabel = LocalizationConstants.Keyword.OrderNumberSign.Localized();
                            order.WebOrderNumberLabel = LocalizationConstants.Keyword.WebOrderNumberSign.Localized();
                            order.PONumberLabel = LocalizationConstants.Keyword.PONumberSign.Localized();
                        }
                    }

                    UpdateModelList(result.Orders, result.Pagination);
                }
                else
                {
                    // The offline message appears only for a failed first page; later pages only
                    // get the error popup.
                    if (CurrentPage == 1 && IsOffline)
                    {
                        ShowOfflineMessage = true;
                    }

                    DisplayDataErrorPopup();
                }

                // These stay at 0 and false when an exception skips this point, and the search
                // analytics below report them that way.
                resultsCount = result?.Orders?.Count ?? 0;
                apiCallIsSuccessful = result?.Orders != null;
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                ClearLoadingSpinners();

                // Tracked whenever any search text was passed, including an empty string; only
                // null skips the event.
                if (searchText != null)
                {
                    var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewSearchResults, ScreenName)
                        .WithProperty(AnalyticsConstants.EventPropertySearchTerm, searchText)
                        .WithProperty(AnalyticsConstants.EventPropertyResultsCount, resultsCount.ToString())
                        .WithProperty(AnalyticsConstants.EventPropertySuccessful,
                            apiCallIsSuccessful.ToString());
                    trackingService.TrackEvent(analyticsEvent);
                }
            }
        }

        private void SortButtonPressed(object sender)
        {
            // Lazy creation means the handlers are attached exactly once.
            if (sortToolMenu == null)
            {
                var sortOrders = orderService.AvailableSortOrders;

                sortToolMenu = new SortToolMenu<OrderSortOrder>(sortOrders, currentSortOrder)
                    {Title = LocalizationConstants.Keyword.SortBy.Localized()};
                sortToolMenu.SortSelected += SortToolMenuSelected;
                sortToolMenu.OnDismissHandler += OnCancelSort;
            }

            // The sender from the command is passed through to DisplayToolMenu with the menu.
            platformService.DisplayToolMenu(sortToolMenu, sender);

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen,
                    AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName);
            trackingService.TrackEvent(analyticsEvent);
        }

        private void OnCancelSort()
        {
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventCancelSort,
                    AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName);
            trackingService.TrackEvent(analyticsEvent);
        }

        private void SortToolMenuSelected(object sender, OrderSortOrder? orderSort)
        {
            // A null selection is ignored; a value goes through the CurrentSortOrder setter, which
            // reloads and tracks the sort.
            if (orderSort.HasValue)
            {
                CurrentSortOrder = orderSort.Value;
            }
        }

        private async Task ReorderAllProducts(int orderIndex)
        {
            var orderInList = ModelList[orderIndex];
            // The web order number is preferred, and the ERP number is used when it is empty.
            var orderNumber = string.IsNullOrEmpty(orderInList.WebOrderNumber)
                ? orderInList.ErpOrderNumber
                : orderInList.WebOrderNumber;
            // The full order is fetched and stored so the base class can read it through
            // CurrentOrder; null shows an error alert instead of the confirmation.
            currentOrder = await orderService.GetOrder(orderNumber);
            if (currentOrder == null)
            {
                platformService.DisplayNoResultAlert(
                    LocalizationConstants.Keyword.Error.Localized(),
                    LocalizationConstants.Keyword.SomethingWentWrong.Localized(),
                    LocalizationConstants.Keyword.OK.Localized());
            }
            else
            {
                await DisplayReorderAllProductsConfirmationAlert();
            }
        }

        private void SelectOrder(API.Models.Order order)
        {
            // A null order is ignored, so navigation happens only for a real selection.
            if (order == null)
            {
                return;
            }

            navigationService.Navigate(typeof(OrderDetailViewModel), order);
        }

        private void SelectFilter()
        {
            // Navigate is not awaited; the remove-then-add keeps one AfterClose subscription
            // however often the filter button is pressed.
            navigationService.Navigate(typeof(OrderFilterViewModel), new FilterParameter());
            navigationService.AfterClose -= UpdateFiltersHandler;
            navigationService.AfterClose += UpdateFiltersHandler;
        }

        private void SaveCurrentParameters(OrderSortOrder sortOrder, List<string> filterAttributes, string searchText = null)
        {
            // Fields are written directly so that saving parameters inside LoadOrders does not
            // trigger the reloading setters again.
            currentSearchText = searchText;
            currentSortOrder = sortOrder;
            if (filterAttributes != null)
            {
                // A new list copies the ids, so later changes to the caller's list, such as the
                // one on orderService, do not alter the saved filters.
                SelectedFilterValueIds = new List<string>(filterAttributes);
                // The badge count comes from the service rather than from the length of the list.
                SelectedFiltersCount = orderService.SelectedFiltersCount;
            }
        }

        private async void UpdateFiltersHandler(object sender, IMvxNavigateEventArgs args)
        {
            // AfterClose fires for every closed view model, so only the order filter screen is
            // handled.
            if (!(args.ViewModel is OrderFilterViewModel))
            {
                return;
            }

            // The handler removes itself after one filter screen closes; SelectFilter adds it
            // again on the next visit.
            navigationService.AfterClose -= UpdateFiltersHandler;
            // The new filter ids come from orderService, where the filter screen leaves its
            // selection.
            await LoadOrders(currentSortOrder, orderService.SelectedFilterValueIds, currentSearchText);
        }

        /// <summary>
        /// Both null means no change, and exactly one null means a change; otherwise the lists are
        /// compared without regard to order, so ["A","B"] against ["B","A"] returns false, while
        /// ["A"] against ["A","B"] returns true because the counts differ.
        /// </summary>
        private bool FiltersChanged(List<string> filterAttributes)
        {
            if (filterAttributes == null && SelectedFilterValueIds == null)
            {
                return false;
            }

            if (filterAttributes == null || SelectedFilterValueIds == null)
            {
                return true;
            }

            return (!filterAttributes.All(o => SelectedFilterValueIds.Contains(o)) ||
                    filterAttributes.Count != SelectedFilterValueIds.Count);
        }
    }
}
