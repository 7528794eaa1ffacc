/*
 * Holds the shared logic of a picker screen that lists items, filters them by a typed query and
 * returns the one the user taps. MvvmCross calls Prepare first, which stores the parameter, and
 * then Initialize. Initialize builds the search bar, fills in the texts and loads the items
 * through the subclass's GetItemsAsync. LoadItemsAsync keeps the full list in allItems, and
 * UpdateItems rebuilds Items from it on every search. Each row carries the shared
 * SelectItemCommand, so tapping a row closes the screen with that row's item.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Selection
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
    /// Shared part of the user and sales rep pickers: a searchable list with the item chosen so far
    /// marked. Picking a row closes the screen with it; cancelling closes it with no result.
    /// </summary>
    public abstract class CatalogTypeSelectingViewModelBase : ViewModelBase<CatalogTypeSelectingParameter, CatalogTypeSelectingResult>
    {
        protected readonly IQuoteService quoteService;
        /// <summary>
        /// Read only by LoadItemsAsync, to get the signed-in user name that RemoveMyself filters
        /// out.
        /// </summary>
        protected readonly ISessionService sessionService;

        /// <summary>
        /// Set in Prepare and never left null there: a missing parameter becomes an empty one, with
        /// no current item and RemoveMyself false. Both LoadItemsAsync and UpdateItems read it.
        /// </summary>
        protected CatalogTypeSelectingParameter parameter;

        /// <summary>
        /// Everything loaded; the search only narrows what Items shows.
        /// </summary>
        private List<CatalogTypeDto> allItems = new List<CatalogTypeDto>();

        /// <summary>
        /// Replaced by a new collection on every filter rather than edited in place, so the view
        /// rebinds through the setter's change notice.
        /// </summary>
        private MvxObservableCollection<OptionalCatalogTypeViewModel> items;
        private SearchBarViewModel searchBarViewModel;
        /// <summary>
        /// True whenever the filtered list is empty, whether the query matched nothing or the load
        /// produced nothing.
        /// </summary>
        private bool noItemsFound;
        private string noItemsFoundText;

        private MvxAsyncCommand<string> searchCommand;
        private MvxAsyncCommand<OptionalCatalogTypeViewModel> selectItemCommand;

        protected CatalogTypeSelectingViewModelBase(
            IQuoteService quoteService,
            ISessionService sessionService,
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
            this.quoteService = quoteService;
            this.sessionService = sessionService;
        }

        #region Properties

        public MvxObservableCollection<OptionalCatalogTypeViewModel> Items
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

        public bool NoItemsFound
        {
            get => this.noItemsFound;
            set
            {
                this.noItemsFound = value;
                this.RaisePropertyChanged(() => this.NoItemsFound);
            }
        }

        public string NoItemsFoundText
        {
            get => this.noItemsFoundText;
            set
            {
                this.noItemsFoundText = value;
                this.RaisePropertyChanged(() => this.NoItemsFoundText);
            }
        }

        /// <summary>
        /// Created on first read and then reused, so the search bar and any binding share one
        /// command instance.
        /// </summary>
        public MvxAsyncCommand<string> SearchCommand
        {
            get
            {
                this.searchCommand = this.searchCommand ?? new MvxAsyncCommand<string>(this.SearchAsync);
                return this.searchCommand;
            }
        }

        /// <summary>
        /// The same instance is handed to every row as its ActionLink, so a tap runs
        /// SelectItemAsync with that row.
        /// </summary>
        public MvxAsyncCommand<OptionalCatalogTypeViewModel> SelectItemCommand
        {
            get
            {
                this.selectItemCommand = this.selectItemCommand ?? new MvxAsyncCommand<OptionalCatalogTypeViewModel>(this.SelectItemAsync);
                return this.selectItemCommand;
            }
        }

        #endregion

        #region Life cycle

        public override void Prepare(CatalogTypeSelectingParameter parameter)
        {
            base.Prepare(parameter);

            // Any CurrentItem and RemoveMyself sent by the caller are kept as they are.
            this.parameter = parameter ?? new CatalogTypeSelectingParameter();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Built here rather than in the constructor, after Prepare. Its search runs the local
            // filter, and its cancel uses the base class's CancelCommand.
            this.SearchBarViewModel = new SearchBarViewModel
            {
                SearchCommand = this.SearchCommand,
                CancelCommand = this.CancelCommand,
                SearchHint = LocalizationConstants.Keyword.Search.Localized()
            };

            // Runs after the search bar exists so the bar receives the Title. The null check in
            // ReloadLocalization covers any call made before this point.
            this.ReloadLocalization();

            // Loads last, so UpdateItems can read a query already sitting in the search bar.
            await this.LoadItemsAsync();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.NoItemsFoundText = LocalizationConstants.Keyword.NoResultFoundMessage.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();

            if (this.SearchBarViewModel != null)
            {
                this.SearchBarViewModel.Title = this.Title;
            }
        }

        /// <summary>
        /// Does not call base.Cancel. It closes with no result object, which is how the caller
        /// tells a cancel from a pick.
        /// </summary>
        protected override void Cancel()
        {
            this.navigationService.Close(this);
        }

        #endregion

        /// <summary>
        /// The items to pick from; null when they could not be read.
        /// </summary>
        protected abstract Task<List<CatalogTypeDto>> GetItemsAsync();

        /// <summary>
        /// Leaves out the signed-in user when the parameter asks for it; a failed read shows the
        /// offline message or the error popup and an empty list.
        /// </summary>
        private async Task LoadItemsAsync()
        {
            this.IsLoading = true;
            try
            {
                // Refreshed before the read, so IsOffline reflects the current state when deciding
                // between the offline message and the error popup.
                this.RefreshOnlineStatus();

                var result = await this.GetItemsAsync();
                if (result == null)
                {
                    if (this.IsOffline)
                    {
                        this.ShowOfflineMessage = true;
                    }
                    else
                    {
                        this.DisplayDataErrorPopup();
                    }

                    // An empty list lets the rest of the method run, so the screen shows its
                    // no-results text.
                    result = new List<CatalogTypeDto>();
                }

                if (this.parameter != null && this.parameter.RemoveMyself)
                {
                    // Ids are compared with the session user name, ignoring case: with user
                    // "JSmith", an item with Id "jsmith" is dropped. With no session, userName is
                    // null, so items with a null Id are dropped as well.
                    var userName = (await this.sessionService.GetCurrentSession())?.UserName;
                    result = result.Where(o => !string.Equals(o?.Id, userName, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // Null entries are removed here once, which lets UpdateItems read o.Name and o.Id
                // without checks.
                this.allItems = result.Where(o => o != null).ToList();
                this.UpdateItems(this.SearchBarViewModel?.SearchQuery);
            }
            catch (Exception exception)
            {
                // On any exception the earlier allItems and Items stay as they were, which at
                // first means an empty list and no collection. IsLoading is still reset in
                // finally.
                this.trackingService.TrackException(exception);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Keeps the items whose name, description or id holds the query, ignoring case.
        /// </summary>
        private void UpdateItems(string query)
        {
            // A query of only spaces trims to empty and shows everything. The query " ab " becomes
            // "ab" and matches a name such as "Cabot".
            query = query?.Trim();
            var shownItems = string.IsNullOrEmpty(query)
                ? this.allItems
                : this.allItems.Where(o => Contains(o.Name, query) || Contains(o.Description, query) || Contains(o.Id, query)).ToList();

            // The highlight compares Ids with ==, which is ordinal and case-sensitive, unlike the
            // case-blind comparison used when removing the signed-in user.
            this.Items = new MvxObservableCollection<OptionalCatalogTypeViewModel>(shownItems.Select(o => new OptionalCatalogTypeViewModel
            {
                Item = o,
                IsTitleHighlighted = this.parameter?.CurrentItem != null && o.Id == this.parameter.CurrentItem.Id,
                HasAction = true,
                ActionLink = this.SelectItemCommand
            }));
            this.NoItemsFound = this.Items.Count == 0;
        }

        private static bool Contains(string text, string query)
        {
            // A null field never matches, so an item with no description can still match on its
            // name or id.
            return text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private async Task SearchAsync(string query)
        {
            // Filters synchronously over the list already loaded; nothing is fetched again.
            this.UpdateItems(query);
        }

        private async Task SelectItemAsync(OptionalCatalogTypeViewModel itemViewModel)
        {
            // Tapping an empty or null row does nothing and leaves the screen open.
            if (itemViewModel?.Item == null)
            {
                return;
            }

            await this.navigationService.Close(this, new CatalogTypeSelectingResult
            {
                SelectionItem = itemViewModel.Item
            });
        }
    }
}
