/*
 * Shows a paged, sortable list of carts whose status is "Saved". Initialize loads cart settings
 * first and then the first page, because every item view model is prepared with the shared
 * CartSettings. The paging base calls LoadMore for later pages, which reuse CurrentPage and
 * CurrentSortOrder. A new sort order, or a reload flag found in navigation state, clears the list
 * and restarts at page one. Selecting an item navigates to the detail screen with its cart.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Attributes;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
	public class SavedOrdersViewModel : PagingViewModelBase<Jalnotec.Commerce.API.Models.Cart, SavedOrdersItemViewModel>
	{
		private readonly ILocatorService locatorService;
		private readonly INavigationState navigationState;
		private readonly ICartService cartService;
		
		/// <summary>
		/// Set by LoadSettings and handed to every item; it stays unchanged, possibly null, if
		/// loading settings throws.
		/// </summary>
		public CartSettings CartSettings;
		
		private string noSavedOrdersFoundInfoText;
		private bool noSavedOrdersAvailable;
		private CartSortOrder currentSortOrder;
		
		private MvxCommand<SavedOrdersItemViewModel> selectSavedOrdersCommand;
		private MvxCommand<object> sortCommand;
		private bool sortingEnabled;
		
		private SortToolMenu<CartSortOrder> sortToolMenu;
		
		protected override string ScreenName => AnalyticsConstants.ScreenNameSavedOrders;
		protected override string WebsitePath => "redirectto/SavedOrderListPage";
		
		private SearchBarViewModel searchBarViewModel;
		
		public MvxAsyncCommand<SavedOrdersItemViewModel> SavedOrdersAppearingCommand { get; }
		
		public string NoSavedOrdersFoundInfoText
		{
			get { return noSavedOrdersFoundInfoText; }
			set
			{
				noSavedOrdersFoundInfoText = value;
				RaisePropertyChanged(() => NoSavedOrdersFoundInfoText);
			}
		}
		
		public bool NoSavedOrdersAvailable
		{
			get { return noSavedOrdersAvailable; }
			set
			{
				noSavedOrdersAvailable = value;
				RaisePropertyChanged(() => NoSavedOrdersAvailable);
			}
		}
		
		public CartSortOrder CurrentSortOrder
		{
			get => currentSortOrder;
			set
			{
				// Only a real change is tracked and reloads, so picking the current order again
				// does nothing.
				if (currentSortOrder != value)
				{
					var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventSort, AnalyticsConstants.ScreenNameSortSelection)
						.WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName)
						.WithProperty(AnalyticsConstants.EventPropertySortOption, SortOrderAttribute.GetSortOrderValue(value));
					trackingService.TrackEvent(analyticsEvent);
					
					currentSortOrder = value;
					// Not awaited, so the setter returns while the first page is still loading.
					ReloadSavedOrders();
				}
			}
		}
		
		public MvxCommand<SavedOrdersItemViewModel> SelectSavedOrdersCommand => selectSavedOrdersCommand ?? (selectSavedOrdersCommand = new MvxCommand<SavedOrdersItemViewModel>(SelectSavedOrders));
		
		public MvxCommand<object> SortCommand => sortCommand ?? (sortCommand = new MvxCommand<object>(ShowSortMenu));
		
		public bool SortingEnabled
		{
			get => sortingEnabled;
			set
			{
				sortingEnabled = value;
				RaisePropertyChanged(() => SortingEnabled);
			}
		}
		
		public SearchBarViewModel SearchBarViewModel
		{
			get => searchBarViewModel;
			set
			{
				searchBarViewModel = value;
				RaisePropertyChanged(() => SearchBarViewModel);
			}
		}
		
		public SavedOrdersViewModel(
			IWebsiteService websiteService,
			IAppConfigurationService appConfigurationService,
			ITrackingService trackingService,
			IClientService clientService,
			IDeviceService deviceService,
			INetworkService networkService,
			IPlatformService platformService,
			IMvxNavigationService navigationService,
			ISettingsService settingsService,
			ILocatorService locatorService,
			INavigationState navigationState,
			ICartLineService cartLineService,
			ILocalStorageService localStorageService,
			ICartService cartService)
			: base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
		{
			this.locatorService = locatorService;
			this.navigationState = navigationState;
			this.cartService = cartService;

			SavedOrdersAppearingCommand = CreateModelAppearingCommand();
		}
		
		public override async Task Initialize()
		{
			await base.Initialize();
			
			ReloadLocalization();
			
			// If this differs from the field's current value, the setter already tracks a sort
			// event and starts a reload before the settings load below.
			CurrentSortOrder = CartSortOrder.CreatedOnDescending;
			HasOverflowMenu = true;
			IsLoading = true;
			
			await LoadSettings();
			
			await ReloadSavedOrders();
			
			// A null list after the reload means no page was ever stored, so going offline shows
			// the offline message instead of an empty list.
			if (ModelList == null && IsOffline)
			{
				ShowOfflineMessage = true;
			}
			
			// Built last, so the ReloadLocalization call above skipped its title update through
			// the null check.
			SearchBarViewModel = new SearchBarViewModel
			{
				Title = LocalizationConstants.Keyword.SavedOrders.Localized(),
				CancelCommand = CancelCommand,
				OverflowCommand = OverflowMenuCommand,
				SortCommand = SortCommand
			};
		}
		
		public override async void ViewAppearing()
		{
			base.ViewAppearing();

			// The flag is read once and then removed whether true or false, so a later appearance
			// does not reload again unless the flag is set anew.
			if (navigationState.TryGetValue(CoreConstants.SavedOrdersShouldReloadKey, out object value))
			{
				if ((bool)value)
				{
					await ReloadSavedOrders();
				}

				navigationState.Remove(CoreConstants.SavedOrdersShouldReloadKey);
			}
		}
		
		public override void ViewAppeared()
		{
			base.ViewAppeared();
			
			trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
		}
		
		protected override void ReloadLocalization()
		{
			base.ReloadLocalization();
			
			Title = LocalizationConstants.Keyword.SavedOrders.Localized();
			NoSavedOrdersFoundInfoText = LocalizationConstants.Keyword.NoSavedOrders.Localized();
			
			if (SearchBarViewModel != null)
			{
				SearchBarViewModel.Title = Title;
			}
		}
		
		/// <summary>
		/// Loads whatever page CurrentPage holds when the base calls this, with the active sort
		/// order.
		/// </summary>
		protected override async Task LoadMore()
		{
			await LoadSavedOrders(CurrentSortOrder);
		}
		
		private async Task LoadSettings()
		{
			try
			{
				var webCartSettings = await settingsService.GetCartSettingAsync();
				
				// A null result falls back to default settings, so items never receive null from a
				// successful call.
				CartSettings = webCartSettings ?? new CartSettings();
			}
			catch (Exception ex)
			{
				trackingService.TrackException(ex);
				DisplayDataErrorPopup();
			}
		}
		
		private async Task ReloadSavedOrders()
		{
			// Resetting to page one makes LoadSavedOrders show the full-screen loading state
			// instead of the bottom spinner.
			ModelList?.Clear();
			CurrentPage = 1;
			
			await LoadSavedOrders(CurrentSortOrder);
		}
		
		private async Task LoadSavedOrders(CartSortOrder sortOrder)
		{
			// For example, CurrentPage 1 sets IsLoading, while CurrentPage 3 sets
			// ShowBottomLoadingSpinner.
			if (CurrentPage == 1)
			{
				IsLoading = true;
			}
			else
			{
				ShowBottomLoadingSpinner = true;
			}
			
			try
			{
				var parameters = new CartQueryParameters
				{
					Status = "Saved",
					Page = CurrentPage,
					PageSize = DefaultPageSize,
					Sort = SortOrderAttribute.GetSortOrderValue(sortOrder)
				};
				var savedOrdersResult = await cartService.GetCarts(parameters);
				
				// A null result or null Carts counts as a failure; an empty Carts list is passed
				// on as a normal page.
				if (savedOrdersResult?.Carts != null)
				{
					UpdateModelList(await ConvertToViewModels(savedOrdersResult.Carts), savedOrdersResult.Pagination);
				}
				else
				{
					DisplayDataErrorPopup();
					
					// The offline message is only for the first page; a failed later page keeps
					// the rows already shown.
					if (CurrentPage == 1 && IsOffline)
					{
						ShowOfflineMessage = true;
					}
				}
			}
			catch (Exception ex)
			{
				trackingService.TrackException(ex);
				DisplayDataErrorPopup();
			}
			finally
			{
				// Runs on success, failure and exception alike, so no spinner is left showing;
				// sorting is disabled when the base reports no results.
				ClearLoadingSpinners();
				SortingEnabled = !NoSearchResultsFound;
			}
		}
		
		private async Task<List<SavedOrdersItemViewModel>> ConvertToViewModels(IList<Jalnotec.Commerce.API.Models.Cart> carts)
		{
			var viewModels = new List<SavedOrdersItemViewModel>();
			
			// Items are built one after another and awaited in turn, so the list keeps the
			// server's order.
			foreach (var cart in carts)
			{
				var viewModel = await ConvertToViewModel(cart);
				viewModels.Add(viewModel);
			}

			return viewModels;
		}
		
		private async Task<SavedOrdersItemViewModel> ConvertToViewModel(Jalnotec.Commerce.API.Models.Cart cart)
		{
			// Built through the locator so that its constructor dependencies are supplied, then
			// prepared and initialized here because these items are never navigated to.
			var vm = locatorService.Construct<SavedOrdersItemViewModel>();
			vm.Prepare(new SavedOrdersItemViewModelParameter
			{
				Cart = cart,
				CartSettings = CartSettings
			});
			await vm.Initialize();
			
			return vm;
		}
		
		private void ShowSortMenu(object sender)
		{
			// The menu and its handlers are created once and reused until the view disappears,
			// which keeps a single subscription per handler.
			if (sortToolMenu == null)
			{
				// The menu's default matches the CreatedOnDescending order set in Initialize.
				sortToolMenu = new SortToolMenu<CartSortOrder>(CartSortOrder.CreatedOnDescending)
				{
					Title = LocalizationConstants.Keyword.SortBy.Localized()
				};
				sortToolMenu.SortSelected += SortToolMenuSelected;
				sortToolMenu.OnDismissHandler += OnCancelSort;
			}
			
			var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, AnalyticsConstants.ScreenNameSortSelection)
				.WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName);
			trackingService.TrackEvent(analyticsEvent);

			platformService.DisplayToolMenu(sortToolMenu, sender);
		}

		private void OnCancelSort()
		{
			var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventCancelSort, AnalyticsConstants.ScreenNameSortSelection)
				.WithProperty(AnalyticsConstants.EventPropertyReferenceType, ScreenName);
			trackingService.TrackEvent(analyticsEvent);
		}

		private void SortToolMenuSelected(object sender, CartSortOrder? e)
		{
			// A selection without a value leaves the current order unchanged.
			if (!e.HasValue)
			{
				return;
			}

			// Goes through the property setter, so it gets the setter's tracking and reload, or
			// does nothing for the same order.
			CurrentSortOrder = e.Value;
		}

		public override void ViewDisappeared()
		{
			// Detaching the handlers keeps the menu from calling back into this view model after
			// it leaves the screen; the next ShowSortMenu builds a fresh menu.
			if (sortToolMenu != null)
			{
				sortToolMenu.SortSelected -= SortToolMenuSelected;
				sortToolMenu.OnDismissHandler -= OnCancelSort;
				sortToolMenu = null;
			}

			base.ViewDisappeared();
		}

		protected override IToolMenu GetOverflowToolMenu()
		{
			var menu = base.GetOverflowToolMenu();

			// Replaces any items the base menu had with a single View on Website entry.
			menu.Items = new List<IToolMenuItem>
			{
				new ToolMenuItem
				{
					Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
					Action = ViewOnWebsite
				}
			};
			
			return menu;
		}
		
		private void SelectSavedOrders(SavedOrdersItemViewModel itemViewModel)
		{
			// Passes the underlying cart model to the detail screen, not the item view model.
			navigationService.Navigate(typeof(SavedOrdersDetailViewModel), itemViewModel.Cart);
		}
	}
}
