/*
 * Builds a single status filter for an order list, starting from the ids already selected in the
 * order service and writing the result back to it. Initialize copies the service's selected ids,
 * and LoadFilters then shows each status display name as one row, even when several ERP statuses
 * share that name. It also keeps a map from each name to all of its status ids. SelectFilter adds
 * or removes every id behind the tapped row and reloads. Save stores the count of selected names
 * and a copy of the ids in the service, then tracks an analytics event.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Jalnotec.Commerce.Core.Services.Constants.LocalizationConstants;

namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    public class OrderFilterViewModel : FilterBaseViewModel<FilterParameter>
    {
        /// <summary>
        /// Counts display-name groups that have at least one selected status id. It is set by
        /// LoadFilters, zeroed by Clear and written out by Save.
        /// </summary>
        private int selectedFiltersCount;
        private readonly IOrderService orderService;

        /// <summary>
        /// Maps each display name to one entry per ERP status that shares it, so one visible row
        /// can toggle all of its ids.
        /// </summary>
        private Dictionary<string, List<FilterValueViewModel>> statusFilterValuesMap;

        protected override string ScreenName => AnalyticsConstants.ScreenNameFilterSelection;

        public OrderFilterViewModel(IWebsiteService websiteService, Services.Interfaces.IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, Services.Interfaces.IDeviceService deviceService, INetworkService networkService, Services.Interfaces.IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, IOrderService orderService, ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.orderService = orderService;
        }

        public override async Task Initialize()
        {
            // The list is copied, so changes made on this screen reach the service only through
            // Save.
            AllSelectedFilterValueIds = new List<string>(orderService.SelectedFilterValueIds);
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName).WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameOrders);

            trackingService.TrackEvent(analyticsEvent);
        }

        protected override async Task LoadFilters()
        {
            IsLoading = true;

            try
            {
                var orderStatusMappings = await orderService.GetOrderStatusMappings();

                var orderFilter = new FilterValueViewModelCollection
                {
                    Title = Keyword.Status.Localized(),
                    ExpandCollapseButtonVisible = false,
                    Values = orderStatusMappings?.GroupBy(o => o.DisplayName).Select(o =>
                    {
                        // Each row takes the first mapping's id. For example, statuses A and B
                        // both labelled Open give one Open row with Id A.
                        var useModel = o.First();
                        return new FilterValueViewModel
                        {
                            Id = useModel.ErpOrderStatus,
                            Title = useModel.DisplayName,
                            IsSelected = AllSelectedFilterValueIds.Any(f => f == useModel.ErpOrderStatus)
                        };
                    }).OrderBy(o => o.Title).ToList() ?? new List<FilterValueViewModel>()
                };

                Filters = new MvxObservableCollection<FilterValueViewModelCollection> { orderFilter };

                // Same grouping as the rows, but it keeps every status id of each name.
                statusFilterValuesMap = orderStatusMappings?.GroupBy(o => o.DisplayName).ToDictionary(k => k.Key, g => g.Select(o => new FilterValueViewModel
                {
                    Id = o.ErpOrderStatus,
                    Title = o.DisplayName,
                    IsSelected = AllSelectedFilterValueIds.Any(f => f == o.ErpOrderStatus)
                }).ToList()) ?? new Dictionary<string, List<FilterValueViewModel>>();

                // Counts names, not ids. Open holding two selected ids adds 1.
                selectedFiltersCount = statusFilterValuesMap.Count(d => d.Value.Any(x => x.IsSelected));
            }
            catch (Exception exception)
            {
                // The error is tracked and not rethrown, so Filters and the map keep their earlier
                // values.
                trackingService.TrackException(exception, null);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public override async Task SelectFilter(FilterValueViewModel filterValue)
        {
            // The lookup goes by Title because a row's Id holds only the first status of its
            // group. An unknown title yields an empty list, so nothing changes.
            var filterIds = statusFilterValuesMap.ContainsKey(filterValue.Title) ? statusFilterValuesMap[filterValue.Title].Select(o => o.Id).ToList() : new List<string>();

            // IsSelected is read as the row's state at the time of this call.
            if (filterValue.IsSelected)
            {
                // Ids already present can be added again. The Except branch removes every copy.
                AllSelectedFilterValueIds.AddRange(filterIds);
			}
            else
            {
                AllSelectedFilterValueIds = AllSelectedFilterValueIds.Except(filterIds).ToList();
            }
            
            // Reloading fetches the mappings again and rebuilds the selection flags and the count
            // from the updated ids.
            await LoadFilters();
		}

        protected override void Clear()
        {
            base.Clear();

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventResetFilter, AnalyticsConstants.ScreenNameFilterSelection).WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameOrders);

            trackingService.TrackEvent(analyticsEvent);

            // A Save after Clear reports zero selected filters.
            selectedFiltersCount = 0;
        }

        protected override void Save()
        {
            orderService.SelectedFiltersCount = selectedFiltersCount;
            // The service gets its own copy, so later edits on this screen don't reach it.
            orderService.SelectedFilterValueIds = new List<string>(AllSelectedFilterValueIds);

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventFilter, AnalyticsConstants.ScreenNameFilterSelection)
                .WithProperty(AnalyticsConstants.EventPropertyFilterCount, selectedFiltersCount.ToString())
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameOrders);

            trackingService.TrackEvent(analyticsEvent);
            base.Save();
        }
    }
}
