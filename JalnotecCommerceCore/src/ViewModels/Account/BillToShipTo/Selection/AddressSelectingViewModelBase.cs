namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Shared part of the bill-to and ship-to pickers: a searchable list of addresses loaded a page
    /// at a time, with the address chosen so far marked. Picking a row closes the screen with it;
    /// cancelling closes it with no result.
    /// </summary>
    public abstract class AddressSelectingViewModelBase : PagingViewModelBase<AddressSelectingParameter, AddressCellViewModel, AddressSelectingResult>
    {
        protected readonly IAddressService addressService;

        protected AddressSelectingParameter parameter;

        /// <summary>
        /// The text last searched for; LoadMore keeps using it, so later pages match the same
        /// search.
        /// </summary>
        private string searchQuery;

        private MvxObservableCollection<object> items;
        private SearchBarViewModel searchBarViewModel;
        private string noAddressesFoundText;

        private MvxAsyncCommand<string> searchCommand;
        private MvxAsyncCommand<AddressCellViewModel> selectAddressCommand;

        protected AddressSelectingViewModelBase(
            IAddressService addressService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.addressService = addressService;

            this.AddressAppearingCommand = this.CreateModelAppearingCommand();
        }

        #region Properties

        /// <summary>
        /// The rows of the list: the search bar, then the cells a subclass puts first, then the
        /// addresses. Rebuilt after every page.
        /// </summary>
        public MvxObservableCollection<object> Items
        {
            get => this.items;
            set
            {
                this.items = value;
                this.RaisePropertyChanged(() => this.Items);
            }
        }

        public SearchBarViewModel SearchBarViewModel
        {
            get => this.searchBarViewModel;
            set
            {
                this.searchBarViewModel = value;
                this.RaisePropertyChanged(() => this.SearchBarViewModel);
            }
        }

        public string NoAddressesFoundText
        {
            get => this.noAddressesFoundText;
            set
            {
                this.noAddressesFoundText = value;
                this.RaisePropertyChanged(() => this.NoAddressesFoundText);
            }
        }

        public MvxAsyncCommand<string> SearchCommand
        {
            get
            {
                this.searchCommand = this.searchCommand ?? new MvxAsyncCommand<string>(this.SearchAsync);
                return this.searchCommand;
            }
        }

        public MvxAsyncCommand<AddressCellViewModel> SelectAddressCommand
        {
            get
            {
                this.selectAddressCommand = this.selectAddressCommand ?? new MvxAsyncCommand<AddressCellViewModel>(this.SelectAddressAsync);
                return this.selectAddressCommand;
            }
        }

        /// <summary>
        /// Run by the view for each row that appears; the last row loads the next page.
        /// </summary>
        public MvxAsyncCommand<AddressCellViewModel> AddressAppearingCommand { get; }

        /// <summary>
        /// Cells shown between the search bar and the addresses.
        /// </summary>
        protected virtual IEnumerable<object> LeadingItems => Enumerable.Empty<object>();

        #endregion

        #region Life cycle

        public override void Prepare(AddressSelectingParameter parameter)
        {
            base.Prepare(parameter);

            this.parameter = parameter ?? new AddressSelectingParameter();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            this.SearchBarViewModel = new SearchBarViewModel
            {
                SearchCommand = this.SearchCommand,
                CancelCommand = this.CancelCommand,
                SearchHint = LocalizationConstants.Keyword.Search.Localized()
            };

            this.ReloadLocalization();

            await this.LoadAddressesAsync();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.NoAddressesFoundText = LocalizationConstants.Keyword.NoResultFoundMessage.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();

            if (this.SearchBarViewModel != null)
            {
                this.SearchBarViewModel.Title = this.Title;
            }
        }

        protected override void Cancel()
        {
            this.navigationService.Close(this);
        }

        #endregion

        #region Loading

        /// <summary>
        /// A page of addresses matching the filter, with its pagination; null when they could not be
        /// read.
        /// </summary>
        protected abstract Task<Tuple<IList<Address>, Pagination>> GetAddressesAsync(string filter, int page, int pageSize);

        /// <summary>
        /// Whether the address is the one chosen before this screen opened.
        /// </summary>
        protected abstract bool IsCurrentAddress(Address address);

        protected override async Task LoadMore()
        {
            await this.LoadAddressesAsync();
        }

        /// <summary>
        /// Page one replaces the list; later pages are added to it. A failed read keeps the list
        /// as it was and shows the error popup.
        /// </summary>
        protected async Task LoadAddressesAsync()
        {
            if (this.CurrentPage == DefaultFirstPage)
            {
                this.IsLoading = true;
            }
            else
            {
                this.ShowBottomLoadingSpinner = true;
            }

            try
            {
                this.RefreshOnlineStatus();

                var result = await this.GetAddressesAsync(this.searchQuery, this.CurrentPage, DefaultPageSize);
                if (result?.Item1 == null)
                {
                    if (this.IsOffline)
                    {
                        this.ShowOfflineMessage = true;
                    }
                    else
                    {
                        this.DisplayDataErrorPopup();
                    }

                    return;
                }

                var cells = result.Item1.Select(address => new AddressCellViewModel
                {
                    Address = address,
                    IsSelected = this.IsCurrentAddress(address),
                    HasAction = true,
                    ActionLink = this.SelectAddressCommand
                }).ToList();

                this.UpdateModelList(cells, result.Item2);
                this.UpdateItems();
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                this.ClearLoadingSpinners();
            }
        }

        /// <summary>
        /// Rebuilds the rows from the search bar, the leading cells and the loaded addresses.
        /// </summary>
        protected void UpdateItems()
        {
            var rows = new List<object> { this.SearchBarViewModel };
            rows.AddRange(this.LeadingItems);
            if (this.ModelList != null)
            {
                rows.AddRange(this.ModelList);
            }

            this.Items = new MvxObservableCollection<object>(rows);
        }

        private async Task SearchAsync(string query)
        {
            this.searchQuery = query?.Trim();
            this.CurrentPage = DefaultFirstPage;
            await this.LoadAddressesAsync();
        }

        #endregion

        private async Task SelectAddressAsync(AddressCellViewModel addressCell)
        {
            if (addressCell?.Address == null)
            {
                return;
            }

            await this.navigationService.Close(this, new AddressSelectingResult
            {
                Selection = addressCell.Address,
                IsOneTimeAddress = false
            });
        }
    }
}
