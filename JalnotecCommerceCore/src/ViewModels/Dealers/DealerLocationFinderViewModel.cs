/*
 * Loads dealers near a map search region, page by page, into a bindable list of dealer cells.
 * LoadData builds a query from the region and the current page, fetches dealers through the dealer
 * service, and turns each one into a DealerLocationViewModel through DealerLocationHelper. Page 1
 * replaces the list, while later pages are appended to it, and the inherited model list is updated
 * with the same cells. LoadData and Reset share one CancellationTokenSource field, so a reset
 * cancels a request that is still running. ReloadLocalization fills the no-results text and the
 * search placeholder from site messages.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Dealers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    public class DealerLocationFinderViewModel : BaseLocationFinderViewModel<DefaultParameter, DealerLocationViewModel, DefaultResult>
    {
        private readonly IDealerService dealerService;
        /// <summary>
        /// Set at the start of each LoadData call and nulled in its finally block, so Reset only
        /// has something to cancel while a request is running.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        private MvxObservableCollection<DealerLocationViewModel> dealerLocationViewModels;

        /// <summary>
        /// The setter always notifies, and LoadData always assigns a new collection instead of
        /// adding to the current one, so each page change reaches bindings as a single replacement.
        /// </summary>
        public MvxObservableCollection<DealerLocationViewModel> DealerLocationViewModels
        {
            get => this.dealerLocationViewModels;

            set
            {
                this.dealerLocationViewModels = value;

                this.RaisePropertyChanged(() => this.DealerLocationViewModels);
            }
        }

        public MvxAsyncCommand<DealerLocationViewModel> DealerLocationAppearingCommand { get; private set; }

        public DealerLocationFinderViewModel(
            IAppConfigurationService appConfigurationService,
            ICartLineService cartLineService,
            IClientService clientService,
            IDealerService dealerService,
            IDeviceService deviceService,
            IGooglePlacesService googlePlacesService,
            ILocalStorageService localStorageService,
            ILocationSearchHistoryService locationSearchHistoryService,
            IMapService mapService,
            IMvxNavigationService navigationService,
            INetworkService networkService,
            IPermissionsService permissionsService,
            IPlatformService platformService,
            ISettingsService settingsService,
            ITrackingService trackingService,
            IWebsiteService websiteService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService, mapService, permissionsService, googlePlacesService, locationSearchHistoryService)
        {
            this.dealerService = dealerService;
            this.DealerLocationAppearingCommand = this.CreateModelAppearingCommand();
        }

        /// <summary>
        /// This is async void, so both site-message lookups finish after the caller has returned,
        /// and ConfigureAwait(false) lets the property assignments run off the calling context.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            var noResultsFoundText =
                await this.websiteService.GetSiteMessage(
                    SiteMessageConstants.NameDealerLocatorNoResultsMessage,
                    SiteMessageConstants.DefaultDealerLocatorNoResultsMessage).ConfigureAwait(false);
            this.NoSearchResultsFoundText = noResultsFoundText;

            var placeHolderText =
                await this.websiteService.GetSiteMessage(
                    SiteMessageConstants.NameDealerLocatorLocationSearchLabel,
                    SiteMessageConstants.DefaultDealerLocatorLocationSearchLabel).ConfigureAwait(false);
            this.SearchBarPlaceholder = placeHolderText;
        }

        public override async Task LoadData(bool showToast = false)
        {
            // The call is ignored while a first-page or next-page load is showing, or when no
            // search region has been set yet.
            if (this.IsLoading || this.ShowBottomLoadingSpinner || this.searchRegion == null)
            {
                return;
            }

            // Cancels any earlier request still holding a token, then creates the token that this
            // call passes to GetDealers.
            this.cancellationToken?.Cancel();
            this.cancellationToken = new CancellationTokenSource();

            try
            {
                if (this.deviceService.IsAndroid)
                {
                    // On Android only, the request starts 500 ms later, and this delay does not
                    // observe the token.
                    await Task.Delay(500).ConfigureAwait(false);
                }

                // Page 1 shows the full loading indicator; later pages show only the bottom
                // spinner.
                if (this.currentPage > 1)
                {
                    this.ShowBottomLoadingSpinner = true;
                }
                else
                {
                    this.IsLoading = true;
                }

                // Latitude, longitude and radius come from the current search region, with the
                // radius passed through ConvertMeterToMile; page and page size come from the
                // paging state.
                var maxRadiusParameter =
                    new DealerLocationFinderQueryParameters
                    {
                        Latitude = this.searchRegion.Latitude,
                        Longitude = this.searchRegion.Longitude,
                        Radius = this.ConvertMeterToMile(this.searchRegion.Radius),
                        Page = this.currentPage,
                        PageSize = DefaultPageSize
                    };
                var result = await this.dealerService.GetDealers(maxRadiusParameter, this.cancellationToken?.Token).ConfigureAwait(false);

                // A null result or a null dealer list counts as a failure and shows the error
                // popup; an empty list is still a valid page.
                if (result?.Dealers != null)
                {
                    var viewModels = result.Dealers.Select(o => DealerLocationHelper.CreateDealerLocationViewModel(this.mapService, o)).ToList();

                    // The inherited model list gets the same cell objects as
                    // DealerLocationViewModels, so both lists share them.
                    this.UpdateModelList(viewModels, result.Pagination);

                    if (this.currentPage == 1)
                    {
                        this.DealerLocationViewModels = new MvxObservableCollection<DealerLocationViewModel>(viewModels);
                    }
                    else
                    {
                        // Later pages copy the current cells into a new collection and append the
                        // new page; for example, 20 existing cells plus a 20-dealer page gives a
                        // new collection of 40, assigned in one step.
                        var tempDealerLocationViewModels = new MvxObservableCollection<DealerLocationViewModel>(this.dealerLocationViewModels);
                        tempDealerLocationViewModels.AddRange(new MvxObservableCollection<DealerLocationViewModel>(viewModels));
                        this.DealerLocationViewModels = tempDealerLocationViewModels;
                    }

                    // Shows a toast only for the first page and only when the caller asks, with a
                    // different message when that page is empty.
                    if (this.currentPage == 1 && showToast)
                    {
                        if (viewModels.Count == 0)
                        {
                            this.platformService.DisplayToast(LocalizationConstants.Keyword.NoLocationsFound.Localized());
                        }
                        else
                        {
                            this.platformService.DisplayToast(LocalizationConstants.Keyword.ResultsUpdated.Localized());
                        }
                    }
                }
                else
                {
                    this.DisplayDataErrorPopup();
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Cancellation, for example from Reset, is not caught here and propagates to the
                // caller after the finally block; every other failure is tracked and shows the
                // error popup.
                this.trackingService.TrackException(e);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                // Runs on success, failure and cancellation: it disables the search-this-area
                // button, drops the token and clears the spinners.
                this.SearchThisAreaButtonEnable = false;
                this.cancellationToken = null;
                this.ClearLoadingSpinners();
            }
        }

        public override void Reset()
        {
            // Cancels a running request, returns to page 1, and empties both the dealer list and
            // the inherited model list.
            this.cancellationToken?.Cancel();
            this.CurrentPage = 1;
            this.ClearLoadingSpinners();
            this.DealerLocationViewModels = new MvxObservableCollection<DealerLocationViewModel>();
            this.ModelList = new MvxObservableCollection<DealerLocationViewModel>();
        }
    }
}
