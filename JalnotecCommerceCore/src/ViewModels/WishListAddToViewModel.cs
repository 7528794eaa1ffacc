/*
 * Runs the list picker screen shown when several wish lists are allowed. Prepare keeps the lines
 * to add, the success callback and the message flag. Initialize then loads the empty-state text,
 * the wish list settings and the first page of lists, in that order because building each item
 * needs the settings. Paging and sort changes go through LoadWishLists, which builds item view
 * models with their list actions turned off. Picking a list, or creating one on the create screen,
 * hands the stored values to WishListAddToHelper.AddToWishlist and closes the picker.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    public class WishListAddToViewModel : PagingViewModelBase<WishListAddToParameter, WishListCollectionItemViewModel, WishListAddToResult>
    {
        private readonly IWishListService wishListService;
        private readonly ISessionService sessionService;
        private readonly ISettingsService settingsService;
        private readonly ILocatorService locatorService;

        /// <summary>
        /// Never null after LoadSettings, which falls back to a new settings object.
        /// </summary>
        private Jalnotec.Commerce.API.Models.WishListSettings wishListSettings;
        private WishListAddToCartCollection wishListAddToCartCollection;
        private Action addToListSuccessCallback;
        private bool hideMessage;
        private SortToolMenu<WishListSortOrder> sortToolMenu;
        private WishListSortOrder currentSortOrder;
        private bool canExecuteSortCommand;
        private string noWishListsFoundInfoText;
        private MvxAsyncCommand backCommand;
        private MvxCommand<object> showSortMenuCommand;
        private MvxAsyncCommand showCreateWishListCommand;
        private MvxAsyncCommand<WishListCollectionItemViewModel> selectWishListCommand;
        private string primaryInfoText;
        private string secondaryInfoText;

        /// <summary>
        /// Tags the analytics events this screen sends and the cancel-sort event's reference type.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameWishListAddTo;

        public WishListSortOrder CurrentSortOrder
        {
            get { return currentSortOrder; }
            set
            {
                // Choosing the current order again neither resets paging nor reloads.
                if (currentSortOrder == value)
                {
                    return;
                }

                currentSortOrder = value;
                CurrentPage = 1;
                // Paging restarts at 1, so the reload takes the full loading path; the load is not
                // awaited, and this property raises no change notification.
                LoadWishLists();
            }
        }

        public bool CanExecuteSortCommand
        {
            get { return canExecuteSortCommand; }
            set
            {
                canExecuteSortCommand = value;
                RaisePropertyChanged(() => CanExecuteSortCommand);
            }
        }

        public string NoWishListsFoundInfoText
        {
            get { return noWishListsFoundInfoText; }
            set
            {
                noWishListsFoundInfoText = value;
                RaisePropertyChanged(() => NoWishListsFoundInfoText);
            }
        }

        public MvxAsyncCommand BackCommand
        {
            get
            {
                backCommand = backCommand ?? new MvxAsyncCommand(GoBack);
                return backCommand;
            }
        }

        public MvxCommand<object> ShowSortMenuCommand
        {
            get
            {
                showSortMenuCommand = showSortMenuCommand ?? new MvxCommand<object>(ShowSortMenu);
                return showSortMenuCommand;
            }
        }

        public MvxAsyncCommand ShowCreateWishListCommand
        {
            get
            {
                showCreateWishListCommand = showCreateWishListCommand ?? new MvxAsyncCommand(ShowCreateWishList);
                return showCreateWishListCommand;
            }
        }

        public MvxAsyncCommand<WishListCollectionItemViewModel> SelectWishListCommand
        {
            get
            {
                selectWishListCommand = selectWishListCommand ?? new MvxAsyncCommand<WishListCollectionItemViewModel>(SelectWishList);
                return selectWishListCommand;
            }
        }

        public string PrimaryInfoText
        {
            get { return primaryInfoText; }
            set
            {
                primaryInfoText = value;
                RaisePropertyChanged(() => PrimaryInfoText);
            }
        }

        public string SecondaryInfoText
        {
            get { return secondaryInfoText; }
            set
            {
                secondaryInfoText = value;
                RaisePropertyChanged(() => SecondaryInfoText);
            }
        }

        /// <summary>
        /// Built once in the constructor by the inherited CreateModelAppearingCommand.
        /// </summary>
        public MvxAsyncCommand<WishListCollectionItemViewModel> WishListAppearingCommand { get; private set; }

        public WishListAddToViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, IWishListService wishListService, ISessionService sessionService, ISettingsService settingsService, ILocatorService locatorService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.wishListService = wishListService;
            this.sessionService = sessionService;
            this.settingsService = settingsService;
            this.locatorService = locatorService;

            WishListAppearingCommand = CreateModelAppearingCommand();
        }

        public override void Prepare(WishListAddToParameter parameter)
        {
            // A null parameter leaves the collection and callback null and hideMessage false.
            wishListAddToCartCollection = parameter?.WishListAddToCartCollection;
            addToListSuccessCallback = parameter?.AddToListSuccessCallback;
            hideMessage = parameter?.HideMessage ?? false;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Sorting stays disabled until LoadWishLists finishes and re-enables it when there is
            // more than one list.
            CanExecuteSortCommand = false;

            await LoadSiteMessages();
            await LoadSettings();
            await LoadWishLists();

            // Runs after loading, so the titles are set once the lists are in; it fetches the
            // empty-state text a second time.
            ReloadLocalization();
        }

        private async Task LoadSiteMessages()
        {
            NoWishListsFoundInfoText = await websiteService.GetSiteMessage(SiteMessageConstants.NameWishListNoListsFound, SiteMessageConstants.DefaultValueWishListNoListsFound);
        }

        private async Task LoadSettings()
        {
            var wishListSettings = await settingsService.GetWishListSettingAsync();
            this.wishListSettings = wishListSettings ?? new Jalnotec.Commerce.API.Models.WishListSettings();
        }

        protected override async Task LoadMore()
        {
            await LoadWishLists();
        }

        private async Task LoadWishLists()
        {
            try
            {
                // Page 1 is a fresh load, so it shows the full loading state and clears the
                // no-results flag; later pages only show the bottom spinner.
                if (CurrentPage == 1)
                {
                    IsLoading = true;
                    NoSearchResultsFound = false;
                }
                else
                {
                    ShowBottomLoadingSpinner = true;
                }

                var result = await wishListService.GetWishLists(CurrentPage, DefaultPageSize, CurrentSortOrder);

                // A null response or collection is reported with the data error popup, and so is
                // any exception below, which is also tracked.
                if (result?.WishListCollection != null)
                {
                    var viewModelList = await CreateWishListViewModels(result);
                    UpdateModelList(viewModelList, result.Pagination);
                }
                else
                {
                    DisplayDataErrorPopup();
                }
            }
            catch (Exception ex)
            {
                trackingService.TrackException(ex);
                DisplayDataErrorPopup();
            }
            finally
            {
                ClearLoadingSpinners();
                // Evaluated after ClearLoadingSpinners; a null ModelList makes the comparison
                // false, so 0 or 1 lists disable sorting and 3 lists enable it when not loading.
                CanExecuteSortCommand = !IsLoading && (ModelList?.Count > 1);
            }
        }

        private async Task<IList<WishListCollectionItemViewModel>> CreateWishListViewModels(WishListCollectionModel wishListsResult)
        {
            var viewModels = new List<WishListCollectionItemViewModel>();

            // Items are prepared and initialized one at a time, in the order the service returned
            // them.
            foreach (var wishList in wishListsResult.WishListCollection)
            {
                var itemParameter = new WishListCollectionItemViewModelParameter
                {
                    WishList = wishList,
                    WishListSettings = wishListSettings
                };

                var vm = locatorService.Construct<WishListCollectionItemViewModel>();
                vm.Prepare(itemParameter);
                await vm.Initialize();

                // Change these after ViewModel Initialization to ensure values are not populated
                vm.CanAddWishListToCart = false;
                vm.CanDeleteWishList = false;
                vm.CanLeaveWishList = false;

                viewModels.Add(vm);
            }

            return viewModels;
        }

        private async Task GoBack()
        {
            // Closes with an empty result, so the caller receives no selected list.
            await navigationService.Close(this, new WishListAddToResult());
        }

        private void ShowSortMenu(object sender)
        {
            // Built on first use with NameAscending as its starting choice and its handlers
            // attached once; ViewDisappeared detaches and discards it, so the next call rebuilds
            // it.
            if (sortToolMenu == null)
            {
                sortToolMenu = new SortToolMenu<WishListSortOrder>(WishListSortOrder.NameAscending) { Title = LocalizationConstants.Keyword.SortBy.Localized() };
                sortToolMenu.SortSelected += SortToolMenuSelected;
                sortToolMenu.OnDismissHandler += OnCancelSort;
            }

            platformService.DisplayToolMenu(sortToolMenu, sender);
        }

        private void OnCancelSort()
        {
            // Closing the menu without a choice records a cancel event tagged with this screen's
            // name.
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventCancelSort, AnalyticsConstants.ScreenNameSortSelection)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName);

            trackingService.TrackEvent(analyticsEvent);
        }

        private void SortToolMenuSelected(object sender, WishListSortOrder? e)
        {
            // A null selection is ignored; otherwise the order setter reloads from page 1 if the
            // order changed.
            if (e != null)
            {
                CurrentSortOrder = (WishListSortOrder)e;
            }
        }

        private async Task ShowCreateWishList()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewCreateList, ScreenName));

            var viewModelParameter = new WishListInformationViewModelParameter
            {
                PresentationType = WishListInformationPresentationType.CreateNewList
            };

            // Opens the list information screen in create mode and waits for its result.
            var result = await navigationService.Navigate<WishListInformationViewModel, WishListInformationViewModelParameter, WishListInformationViewModelResult>(viewModelParameter);
            
            // Only a result carrying the new list continues; any other result leaves the picker
            // open.
            if (result?.UpdatedWishList != null)
            {
                // On Android, the add waits 500 milliseconds after the create screen returns.
                if (deviceService.IsAndroid)
                    await Task.Delay(500);

                // The add is started without being awaited, so the picker closes while the add,
                // its callback and its toast may still be pending.
                WishListAddToHelper.AddToWishlist(wishListAddToCartCollection, result.UpdatedWishList, wishListService, websiteService, platformService, addToListSuccessCallback, hideMessage);
                await navigationService.Close(this);
            }
        }

        private async Task SelectWishList(WishListCollectionItemViewModel selectedWishList)
        {
            // As in ShowCreateWishList, the add runs without being awaited and the picker closes
            // right away, so the helper's callback and toast come later.
            WishListAddToHelper.AddToWishlist(wishListAddToCartCollection, selectedWishList.WishList, wishListService, websiteService, platformService, addToListSuccessCallback, hideMessage);
            await navigationService.Close(this);
        }

        public override void ViewDisappeared()
        {
            // Unhooks the sort handlers and drops the menu, so it is rebuilt with fresh handlers
            // if the view shows again.
            if (sortToolMenu != null)
            {
                sortToolMenu.SortSelected -= SortToolMenuSelected;
                sortToolMenu.OnDismissHandler -= OnCancelSort;
                sortToolMenu = null;
            }

            base.ViewDisappeared();
        }

        /// <summary>
        /// Does not call the base version, so a language change refetches only the empty-state text
        /// here, not the base alert texts; that text is awaited before the other texts are set.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            await LoadSiteMessages();

            Title = LocalizationConstants.Keyword.SelectList.Localized();
            PrimaryInfoText = LocalizationConstants.Keyword.CreateNewList.Localized();
            SecondaryInfoText = LocalizationConstants.Keyword.CreateNewListInfoMessage.Localized();

            // Retitles the sort menu only if it exists; a menu built later gets the localized
            // title when it is created.
            if (sortToolMenu != null)
            {
                sortToolMenu.Title = LocalizationConstants.Keyword.SortBy.Localized();
            }
        }
    }
}
