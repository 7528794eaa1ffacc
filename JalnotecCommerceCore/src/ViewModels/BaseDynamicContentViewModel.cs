/*
 * Loads a page layout from content management for the current or requested content mode. It maps
 * each widget to a per-widget view model, which it caches by widget Id. It initializes those view
 * models in parallel and publishes the ones left after filtering through DataSource. LoadData is
 * the central path: Initialize, ViewAppearing, localization reload, the refresh and mode-switch
 * commands, and the admin sign-out and session-change messages all lead into it. SkipLoad is
 * shared state: an online load sets it, and each entry point that must force a reload clears it
 * first. The class also acts as the sign-out and change-customer delegate for actions widgets, and
 * it wires the quick-order home screen shortcut.
 */
using Jalnotec.Commerce.API.Models.ContentManagement.Pages;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.API.Services.Messages;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces.Enums;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// Subclasses opt in by overriding PageContentType. While it is null, LoadData loads nothing.
    /// TopLevelViewModelForWidget reads its Value, so it must have a value before any widget is
    /// mapped.
    /// </summary>
    public class BaseDynamicContentViewModel<TParameter, TResult> : ViewModelBase<TParameter, TResult>,
			ActionsWidgetViewModel.ISignOutable, ActionsWidgetViewModel.ICustomerChangable
        where TParameter : class where TResult : class
    {
        #region Fields

        /// <summary>
        /// Gates the reload in ViewAppearing. Initialize sets it true after the first load, and
        /// ViewAppearing clears it when it reloads. Within this class, only Initialize and the
        /// sign-out path that stays on this page set it true again.
        /// </summary>
        protected bool isInitialized;
        /// <summary>
        /// Refreshed from the authentication service each time a layout with widgets is set up.
        /// </summary>
        private bool? isAuthenticated;
        protected readonly ILocatorService locatorService;
        protected readonly IContentConfigurationService contentConfigurationService;
        protected readonly IAuthenticationService authenticationService;
        protected readonly IAdminAuthenticationService adminAuthenticationService;
        protected readonly INavigationState navigationState;
        protected readonly IMvxMessenger messenger;
        protected readonly ISessionService sessionService;
        protected readonly IBiometricAuthenticationService biometricAuthenticationService;

        /// <summary>
        /// Keyed by widget Id, so a widget that comes back with the same Id on a later load gets
        /// the same view model instance. That keeps an unchanged layout equal to the current
        /// DataSource. Entries are removed only by the product carousel callback.
        /// </summary>
        protected Dictionary<string, WidgetViewModel> widgetViewModelsCache = new Dictionary<string, WidgetViewModel>();

        /// <summary>
        /// Holding the token keeps the messenger subscription alive. ViewDestroy disposes the admin
        /// sign-out token when the view is finishing.
        /// </summary>
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken adminSignedOutToken;
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken sessionChangedToken;
        private bool isAdminToolbarVisible;
        private string contentModeTitle;
        private string refreshContentButtonTitle;
        private MvxAsyncCommand refreshContentCommand;
        private string switchContentModeButtonTitle;
        private MvxAsyncCommand switchContentModeCommand;
        private bool isRefreshButtonDisabled;

        /// <summary>
        /// When true, Initialize acts on a QuickOrder home screen action and listens for later
        /// ones, and ViewDestroy detaches that listener.
        /// </summary>
        protected virtual bool ShouldHandlingQuickOrderQuickAction => false;
        /// <summary>
        /// The content type requested from the content configuration service. Null disables loading
        /// entirely.
        /// </summary>
        protected virtual ContentType? PageContentType => null;
        /// <summary>
        /// Allow-list of widget types this page shows. Null accepts every type handled in
        /// TopLevelViewModelForWidget; widgets of types outside the list map to null and are
        /// dropped.
        /// </summary>
        protected virtual List<Type> SupportedTopLevelWidgetTypes => null;

        #endregion
        #region Properties

        /// <summary>
        /// Virtual, so a subclass override sees each assignment that ReloadAccountState makes.
        /// </summary>
        public virtual AccountState CurrentAccountState { get; set; }

        /// <summary>
        /// Passed to the bill-to/ship-to screen as the tab to select once the customer change is
        /// confirmed.
        /// </summary>
        protected virtual TabIndex CurrentTabIndex { get; } = TabIndex.Account;

        private MvxObservableCollection<WidgetViewModel> dataSource = new MvxObservableCollection<WidgetViewModel>();
        /// <summary>
        /// Assigning a new collection raises a change notification. SetupLayoutPageContentManagment
        /// assigns one only when the widget view models differ, while the product carousel callback
        /// removes items from the existing collection in place.
        /// </summary>
        public virtual MvxObservableCollection<WidgetViewModel> DataSource { get =>
		     dataSource;
            set
            {
                dataSource = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        public bool IsAdminToolbarVisible
        {
            get => isAdminToolbarVisible;
            set
            {
                isAdminToolbarVisible = value;
                RaisePropertyChanged(() => IsAdminToolbarVisible);
            }
        }
        public string ContentModeTitle
        {
            get => contentModeTitle;
            set
            {
                contentModeTitle = value;
                RaisePropertyChanged(() => ContentModeTitle);
            }
        }
        public string RefreshContentButtonTitle
        {
            get => refreshContentButtonTitle;
            set
            {
                refreshContentButtonTitle = value;
                RaisePropertyChanged(() => RefreshContentButtonTitle);
            }
        }
        /// <summary>
        /// Created on first access and reused afterwards. It reloads the current mode from the
        /// service without reading the persisted live copy.
        /// </summary>
        public MvxAsyncCommand RefreshContentCommand
        {
            get
            {
                refreshContentCommand = refreshContentCommand ?? new MvxAsyncCommand(RefreshContent);
                return refreshContentCommand;
            }
        }

        public string SwitchContentModeButtonTitle
        {
            get => switchContentModeButtonTitle;
            set
            {
                switchContentModeButtonTitle = value;
                RaisePropertyChanged(() => SwitchContentModeButtonTitle);
            }
        }
        /// <summary>
        /// Created on first access and reused afterwards. It toggles between live and preview
        /// content.
        /// </summary>
        public MvxAsyncCommand SwitchContentModeCommand
        {
            get
            {
                switchContentModeCommand = switchContentModeCommand ?? new MvxAsyncCommand(ChangeContentMode);
                return switchContentModeCommand;
            }
        }
        /// <summary>
        /// Set true when a load starts and cleared in LoadData's finally block, so the button stays
        /// disabled until the load ends, whether it succeeded or failed.
        /// </summary>
        public bool IsRefreshButtonDisabled
        {
            get => isRefreshButtonDisabled;
            set
            {
                isRefreshButtonDisabled = value;
                RaisePropertyChanged(() => IsRefreshButtonDisabled);
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Keeps only the services this page needs directly; the shared ones go to the base view
        /// model.
        /// </summary>
        public BaseDynamicContentViewModel(IWebsiteService websiteService,
          IAppConfigurationService appConfigurationService,
          ITrackingService trackingService,
          IClientService clientService,
          IDeviceService deviceService,
          INetworkService networkService,
          IPlatformService platformService,
          MvvmCross.Navigation.IMvxNavigationService navigationService,
          ICartLineService cartLineService,
          ILocalStorageService localStorageService,
		  ISettingsService settingsService,
          IContentConfigurationService contentConfigurationService,
          ILocatorService locatorService,
          IAuthenticationService authenticationService,
          IAdminAuthenticationService adminAuthenticationService,
          INavigationState navigationState,
          IMvxMessenger messenger,
          IBiometricAuthenticationService biometricAuthenticationService,
          ISessionService sessionService) :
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
            this.locatorService = locatorService;
            this.contentConfigurationService = contentConfigurationService;
            this.authenticationService = authenticationService;
            this.adminAuthenticationService = adminAuthenticationService;
            this.messenger = messenger;
            this.navigationState = navigationState;
            this.biometricAuthenticationService = biometricAuthenticationService;
            this.sessionService = sessionService;
        }

        #endregion
        #region Methods

        public override async Task Initialize()
        {
            isInitialized = false;
            // Subscribed before the first load, so these messages can trigger reloads from this
            // point on.
            adminSignedOutToken = messenger.Subscribe<AdminSignedOutMessage>(AdminSignedOutHandler);
            sessionChangedToken = messenger.Subscribe<SessionChangedMessage>(SessionChangedHandler);

            IsRefreshButtonDisabled = true;
            IsLoading = true;

            // Forces widget content to load on first display. The resulting layout replaces the
            // initially empty DataSource.
            await LoadData(true);
            await PresentAdminToolbarIfNeeed();

            // Set only after the first load. If ViewAppearing runs before this point, it does not
            // start a second load.
            isInitialized = true;

            // The quick action may already have been chosen before this page was created, so its
            // current value is checked once here; later changes arrive through the event handler.
            if (ShouldHandlingQuickOrderQuickAction)
            {
                if (platformService.ChosenHomeScreenQuickAction.HasValue &&
                    platformService.ChosenHomeScreenQuickAction.Value == HomeScreenQuickAction.QuickOrder)
                {
                    await NavigateToQuickOrderScannerIfPossible();
                }
                platformService.ChosenHomeScreenQuickActionPropertyChanged +=
                    ChosenHomeScreenQuickActionPropertyChanged;
            }

            // Base initialization runs last, after content and toolbar state are in place.
            await base.Initialize().ConfigureAwait(false);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Reloads only when the flag is set, and clears the flag first so that later
            // appearances skip the reload. LoadData and the toolbar check are started without
            // awaiting.
            if (isInitialized)
            {
                isInitialized = false;
                UpdateContentModeTitle();
                // With SkipLoad still set from an earlier online load, base LoadData returns at
                // once and only clears IsLoading. Example: Initialize loads while online, so
                // SkipLoad becomes true, and this call then loads nothing.
                LoadData(false);
                PresentAdminToolbarIfNeeed();
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await the reload it starts.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();
            // Forces widget content and skips the persisted live copy. Like any LoadData call, it
            // returns at once while SkipLoad is set.
            await LoadData(true, false);
            UpdateContentModeTitle();
            SwitchContentModeButtonTitle = LocalizationConstants.Keyword.SwitchMode.Localized();
            RefreshContentButtonTitle = LocalizationConstants.Keyword.Refresh.Localized();

            // Every cached widget view model reloads its text, including ones not currently in
            // DataSource.
            WidgetsReloadLocalization();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cleanup runs only when the view is really finishing; otherwise the subscriptions and
            // the quick action listener stay attached.
            if (viewFinishing)
            {
                if (ShouldHandlingQuickOrderQuickAction)
                {
                    platformService.ChosenHomeScreenQuickActionPropertyChanged -=
                        ChosenHomeScreenQuickActionPropertyChanged;
                }

                if (adminSignedOutToken != null)
                {
                    adminSignedOutToken.Dispose();
                    adminSignedOutToken = null;
                }
            }

            base.ViewDestroy(viewFinishing);
        }

      /// <summary>
      /// Turns a content management page into widget view models. An absent or empty widget list
      /// marks the load as failed and leaves DataSource untouched. Otherwise each widget is mapped,
      /// the resulting view models are initialized together, empty ones are filtered out, and
      /// DataSource is replaced only if the result differs.
      /// </summary>
      protected async Task SetupLayoutPageContentManagment(PageContentManagement pageContentManagement, bool shouldForceLoadData = false)
      {
          DoesDataLoadingFailed = false;
          if (pageContentManagement?.Widgets == null || !pageContentManagement.Widgets.OfType<Widget>().Any())
          {
              IsLoading = false;
              DoesDataLoadingFailed = true;
              IsOffline = IsOffline;
              return;
          }

          // Null when the page has no page information.
          Title = pageContentManagement?.PageInformation?.Title;

          isAuthenticated = await authenticationService.IsAuthenticatedAsync();

          var shouldHandlingQuickOrder = false;
              var viewModels = new List<WidgetViewModel>();

          foreach (var widget in pageContentManagement?.Widgets?.OfType<Widget>().ToList() ?? new List<Widget>())
          {
              var viewModel = TopLevelViewModelForWidget(widget, shouldForceLoadData);
              if (viewModel != null)
              {
                  // The force flag reaches both the mapping call and the view model itself.
                  viewModel.ShouldForceLoadData = shouldForceLoadData;
                  viewModels.Add(viewModel);
              }

              // Each actions widget that has an Actions list overwrites the flag. With several
              // such widgets, the last one decides whether the QuickOrder shortcut is offered.
              if (widget is ActionsWidget actionsWidget && actionsWidget.Actions != null)
              {
                  shouldHandlingQuickOrder = actionsWidget.Actions.Select(a => a.Type).Contains(ActionType.QuickOrder);
              }
          }

          // Called on every setup that has widgets, so loading a layout without a quick-order
          // action withdraws the shortcut.
          platformService.ChangeHomeScreenQuickActionAvailability(HomeScreenQuickAction.QuickOrder, shouldHandlingQuickOrder);

          // Runs the initializations concurrently. If one throws, the exception propagates from
          // here, which leaves DataSource as it was; when called from LoadData, it is tracked
          // there.
          await Task.WhenAll(viewModels.Select(vm => vm.Initialize()));

          // Carousels without a product selection and actions widgets without sections are dropped
          // from this load's list after initialization. They stay in the cache.
          viewModels.RemoveAll(vm => vm is ProductCarouselWidgetViewModel productCarouselWidgetViewModel &&
                                   productCarouselWidgetViewModel.ProductSelectionViewModel == null);
          viewModels.RemoveAll(vm => vm is ActionsWidgetViewModel actionsWidget &&
                                     (actionsWidget.ActionsSectionList == null || actionsWidget.ActionsSectionList.Count == 0));

          // Reused cached instances make an unchanged layout equal under SequenceEqual's default
          // equality, so the collection is kept. Example: widgets A,B loaded again as A,B keep the
          // current collection, while B,A or A alone replace it.
          if (dataSource == null)
          {
              DataSource = new MvxObservableCollection<WidgetViewModel>(viewModels);
          }
          else if (!dataSource.SequenceEqual(viewModels))
          {
              DataSource = new MvxObservableCollection<WidgetViewModel>(viewModels);
          }
      }

        /// <summary>
        /// Central loader. forceLoadWidgetContent is passed down to the widget view models.
        /// useCacheForLiveData lets live mode show the persisted copy first. The mode comes from
        /// newContentMode when it is given, and from the service otherwise.
        /// </summary>
        protected virtual async Task LoadData(bool forceLoadWidgetContent = false, bool useCacheForLiveData = true, ContentMode? newContentMode = null)
        {
            // This early exit skips the finally block, so the title and the refresh button are not
            // updated on this path.
            if (SkipLoad || !PageContentType.HasValue)
            {
                IsLoading = false;
                return;
            }

            try
            {
                RefreshOnlineStatus();
                // SkipLoad is set only when online, so an offline attempt leaves later calls free
                // to retry. It is set before any await, so calls that start after this point
                // return early.
                if (!IsOffline)
                {
                    SkipLoad = true;
                }
                PageContentManagement pageContentManagement = null;

                var contentMode = newContentMode ?? contentConfigurationService.CurrentContentMode;

                // Preview content is fetched directly each time and is never read from the
                // persisted live copy.
                if (contentMode == ContentMode.Preview)
                {
                    pageContentManagement = await contentConfigurationService.LoadPreviewContentManagement(PageContentType.Value);
                    await SetupLayoutPageContentManagment(pageContentManagement, forceLoadWidgetContent);
                    return;
                }

                // A mode other than Preview or Live loads nothing, but the finally block still
                // resets the loading state.
                if (contentMode == ContentMode.Live)
                {
                    if (useCacheForLiveData)
                    {
                        pageContentManagement =
                            await contentConfigurationService.GetPersistedLiveContentManagement(PageContentType.Value);
                    }

                    // The cache held nothing usable or was bypassed, so the live page is fetched,
                    // persisted and shown.
                    if (pageContentManagement?.Widgets == null || !pageContentManagement.Widgets.OfType<Widget>().Any())
                    {
                        pageContentManagement = await contentConfigurationService.LoadAndPersistLiveContentManagement(PageContentType.Value, useCacheForLiveData);
                        await SetupLayoutPageContentManagment(pageContentManagement, forceLoadWidgetContent);
                        return;
                    }

                    // A cached page is shown first, and the live page is then fetched and
                    // persisted below. That fresh copy is not bound here. Example: the cache holds
                    // version 1 and the server has version 2; the screen shows version 1 and the
                    // cache now holds version 2 for a later cached load.
                    await SetupLayoutPageContentManagment(pageContentManagement, forceLoadWidgetContent);

                    await contentConfigurationService.LoadAndPersistLiveContentManagement(PageContentType.Value, useCacheForLiveData);
                }
            }
            catch (Exception exception)
            {
                // Failures from any step, including widget initialization, are tracked instead of
                // rethrown. SkipLoad stays set if it was set above.
                trackingService.TrackException(exception, null);
            }
            finally
            {
                // Runs on every path past the early exit, including the preview and live returns
                // and failures.
                UpdateContentModeTitle();
                IsLoading = false;
                IsRefreshButtonDisabled = false;
            }
        }

        /// <summary>
        /// Picks a branch by the widget's runtime type and checks the allow-list. It reuses the
        /// view model cached under the widget Id, or constructs one through the locator and caches
        /// it. It then hands over the widget and page content type. Returns null for types not
        /// handled here or not allowed. A cached entry is cast to the branch's view model type, so
        /// widget Ids are expected to be unique across widget types.
        /// </summary>
        protected virtual WidgetViewModel TopLevelViewModelForWidget(Widget widget, bool shouldForceLoadData = false)
        {
            WidgetViewModel viewModel = null;

            #region CONFIGURE-BOX

            // Every branch follows this same pattern. A new widget type needs its own branch with
            // its matching view model type.
            if (widget is CarouselWidget carouselWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(CarouselWidget)))
                {
                    // Checking the key first keeps Dictionary.Add from throwing on an Id that is
                    // already cached.
                    if (widgetViewModelsCache.ContainsKey(carouselWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[carouselWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<ImageCarouselWidgetViewModel>();
                        widgetViewModelsCache.Add(carouselWidget.Id, viewModel);
                    }
                    ((ImageCarouselWidgetViewModel)viewModel).Widget = carouselWidget;
                    ((ImageCarouselWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is ProductCarouselWidget productCarouselWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(ProductCarouselWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(productCarouselWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[productCarouselWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<ProductCarouselWidgetViewModel>();
                        widgetViewModelsCache.Add(productCarouselWidget.Id, viewModel);
                    }
                    ((ProductCarouselWidgetViewModel)viewModel).OnNoProductsReturnedCallback =
                        (vm) =>
                        {
                            // When the carousel calls this with itself, it is removed from the
                            // cache and from the visible list, so the next load constructs a new
                            // view model for that Id.
                            widgetViewModelsCache.Remove(vm.Widget.Id);
                            DataSource.Remove(vm);
                        };
                    // Set on the widget itself, in addition to the flag the caller sets on the
                    // view model.
                    productCarouselWidget.ShouldForceLoadData = shouldForceLoadData;
                    ((ProductCarouselWidgetViewModel)viewModel).Widget = productCarouselWidget;
                    ((ProductCarouselWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is ActionsWidget actionsWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(ActionsWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(actionsWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[actionsWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<ActionsWidgetViewModel>();
                        widgetViewModelsCache.Add(actionsWidget.Id, viewModel);
                    }
                    ((ActionsWidgetViewModel)viewModel).Widget = actionsWidget;
                    ((ActionsWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is SearchHistoryWidget searchHistoryWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(SearchHistoryWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(searchHistoryWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[searchHistoryWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<SearchHistoryWidgetViewModel>();
                        widgetViewModelsCache.Add(searchHistoryWidget.Id, viewModel);
                    }
                    ((SearchHistoryWidgetViewModel)viewModel).Widget = searchHistoryWidget;
                    ((SearchHistoryWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is HeaderWidget headerWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(HeaderWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(headerWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[headerWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<HeaderWidgetViewModel>();
                        widgetViewModelsCache.Add(headerWidget.Id, viewModel);
                    }
                    ((HeaderWidgetViewModel)viewModel).Widget = headerWidget;
                    ((HeaderWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is SpacerWidget spacerWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(SpacerWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(spacerWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[spacerWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<SpacerWidgetViewModel>();
                        widgetViewModelsCache.Add(spacerWidget.Id, viewModel);
                    }
                    ((SpacerWidgetViewModel)viewModel).Widget = spacerWidget;
                    ((SpacerWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is CurrentLocationWidget currentLocationWidgetwidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(CurrentLocationWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(currentLocationWidgetwidget.Id))
                    {
                        viewModel = widgetViewModelsCache[currentLocationWidgetwidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<CurrentLocationWidgetViewModel>();
                        widgetViewModelsCache.Add(currentLocationWidgetwidget.Id, viewModel);
                    }
                    ((CurrentLocationWidgetViewModel)viewModel).Widget = currentLocationWidgetwidget;
                    ((CurrentLocationWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is PreviousOrdersWidget previousOrdersWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(PreviousOrdersWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(previousOrdersWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[previousOrdersWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<PreviousOrdersWidgetViewModel>();
                        widgetViewModelsCache.Add(previousOrdersWidget.Id, viewModel);
                    }
                    ((PreviousOrdersWidgetViewModel)viewModel).Widget = previousOrdersWidget;
                    ((PreviousOrdersWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is RecentBinNoteWidget recentBinNoteWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(RecentBinNoteWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(recentBinNoteWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[recentBinNoteWidget.Id];
                    }
                    else
                    {
                        viewModel =
                            locatorService.Construct<RecentBinNoteWidgetViewModel>();
                        widgetViewModelsCache.Add(recentBinNoteWidget.Id, viewModel);
                    }
                    ((RecentBinNoteWidgetViewModel)viewModel).Widget = recentBinNoteWidget;
                    ((RecentBinNoteWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }
            else if (widget is LocationNoteWidget locationNoteWidget)
            {
                if (SupportedTopLevelWidgetTypes == null ||
                    SupportedTopLevelWidgetTypes.Contains(typeof(LocationNoteWidget)))
                {
                    if (widgetViewModelsCache.ContainsKey(locationNoteWidget.Id))
                    {
                        viewModel = widgetViewModelsCache[locationNoteWidget.Id];
                    }
                    else
                    {
                        viewModel = locatorService.Construct<LocationNoteWidgetViewModel>();
                        widgetViewModelsCache.Add(locationNoteWidget.Id, viewModel);
                    }
                    ((LocationNoteWidgetViewModel)viewModel).Widget = locationNoteWidget;
                    ((LocationNoteWidgetViewModel)viewModel).PageContentType = PageContentType.Value;
                }
            }

            #endregion

            // Points view-on-website, change-customer and sign-out requests from actions widgets
            // back at this page, which implements the latter two delegate interfaces.
            if (viewModel is ActionsWidgetViewModel actionsWidgetViewModel)
            {
                actionsWidgetViewModel.ViewOnWebsiteDelegate = this;
                actionsWidgetViewModel.ChangeCustomerDelegate = this;
                actionsWidgetViewModel.SignOutDelegate = this;
            }

            return viewModel;
        }

        /// <summary>
        /// Entries whose value is null are skipped.
        /// </summary>
        private void WidgetsReloadLocalization()
        {
            var widgetsWithData = widgetViewModelsCache?.Where(x => x.Value != null)?.ToList();
            if (widgetsWithData != null)
            {
                foreach (var widgetViewModelCache in widgetsWithData)
                {
                    widgetViewModelCache.Value.ReloadLocalization();
                }
            }
        }

        /// <summary>
        /// Looks only at the first actions widget view model in DataSource, and that widget's
        /// action list must contain QuickOrder. With an empty DataSource the result is false.
        /// </summary>
        private bool IsQuickOrderIsAvailable()
        {
            var isQuickOrderAvailable = false;
            if (DataSource != null)
            {
                if ((DataSource.FirstOrDefault(e => e is ActionsWidgetViewModel) is ActionsWidgetViewModel actionsWidgetViewModel) &&
                    actionsWidgetViewModel.Widget.Actions != null &&
                    actionsWidgetViewModel.Widget.Actions.Select(a => a.Type).Contains(ActionType.QuickOrder))
                {
                    isQuickOrderAvailable = true;
                }
            }
            return isQuickOrderAvailable;
        }

        /// <summary>
        /// Navigates to QuickOrderViewModel only when the current layout offers quick order;
        /// otherwise the quick action is ignored.
        /// </summary>
        private async Task NavigateToQuickOrderScannerIfPossible()
        {
            if (IsQuickOrderIsAvailable())
            {
                await navigationService.Navigate(typeof(QuickOrderViewModel));
            }
        }

        /// <summary>
        /// Platform event handler. It returns void, so the navigation is started without awaiting.
        /// </summary>
        private void ChosenHomeScreenQuickActionPropertyChanged(object sender,
            HomeScreenQuickAction? action)
        {
            if (action.HasValue && action.Value == HomeScreenQuickAction.QuickOrder)
            {
                NavigateToQuickOrderScannerIfPossible();
            }
        }

        /// <summary>
        /// The toolbar is shown exactly when the admin authentication service reports an
        /// authenticated session.
        /// </summary>
        private async Task PresentAdminToolbarIfNeeed()
        {
            IsAdminToolbarVisible = await adminAuthenticationService.IsAuthenticatedAsync();
        }

        private async Task ChangeContentMode()
        {
            IsRefreshButtonDisabled = true;
            IsLoading = true;
            SkipLoad = false;
            // Live becomes Preview; Preview, or any other mode, becomes Live.
            var contentMode = contentConfigurationService.CurrentContentMode == ContentMode.Live
                ? ContentMode.Preview
                : ContentMode.Live;
            // SkipLoad was cleared above so that this call actually loads. The live cache is
            // bypassed, so live mode is fetched from the service.
            await LoadData(forceLoadWidgetContent: false, newContentMode: contentMode, useCacheForLiveData: false);
        }

        private async Task RefreshContent()
        {
            IsRefreshButtonDisabled = true;
            IsLoading = true;
            SkipLoad = false;
            // Reloads the current mode without the live cache. Clearing SkipLoad first is
            // required, or LoadData would return immediately after an earlier online load.
            await LoadData(forceLoadWidgetContent: false, newContentMode: null, useCacheForLiveData: false);
        }

        private void UpdateContentModeTitle()
        {
            // Any mode other than Live shows the preview label.
            ContentModeTitle = contentConfigurationService.CurrentContentMode == ContentMode.Live ?
            LocalizationConstants.Keyword.LiveMode.Localized() : LocalizationConstants.Keyword.PreviewMode.Localized();
        }

        /// <summary>
        /// Hides the toolbar and reloads live content, using the persisted live copy if present.
        /// The load is started without awaiting.
        /// </summary>
        private void AdminSignedOutHandler(AdminSignedOutMessage adminSignedOutMessage)
        {
            IsAdminToolbarVisible = false;
            IsRefreshButtonDisabled = true;
            IsLoading = true;
            SkipLoad = false;
            LoadData(forceLoadWidgetContent: false, useCacheForLiveData: true, ContentMode.Live);
        }

        /// <summary>
        /// Clears SkipLoad and starts a forced live load without awaiting it. Base LoadData reads
        /// SkipLoad at entry, before its first await, so this call proceeds.
        /// </summary>
        private void SessionChangedHandler(SessionChangedMessage message)
        {
            try
            {
                IsLoading = true;
                SkipLoad = false;
                LoadData(forceLoadWidgetContent: true, useCacheForLiveData: true, ContentMode.Live);
            }
            finally
            {
                // Runs as soon as LoadData yields, so loads that start afterwards, such as from
                // ViewAppearing, return early until something clears the flag. This happens even
                // if this load was offline.
                SkipLoad = true;
            }
        }

        /// <summary>
        /// Sets the shop, search, account and VMI location reload flags to true in navigation
        /// state. This class only writes them.
        /// </summary>
        protected void CMSPagesShouldReload()
        {
            navigationState.Set(CoreConstants.ShopShouldReloadKey, true);
            navigationState.Set(CoreConstants.SearchShouldReloadKey, true);
            navigationState.Set(CoreConstants.AccountShouldReloadKey, true);
            navigationState.Set(CoreConstants.VMILocationShouldReloadKey, true);
        }

        public void ChangeCustomer()
        {
            // Connectivity is refreshed first, so the offline check uses current status.
            RefreshOnlineStatus();

            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            // Navigation is started without awaiting. The parameter asks the screen to return to
            // this page's tab after confirmation.
            navigationService.Navigate<BillToShipToViewModelParameter>(typeof(BillToShipToViewModel),
                new BillToShipToViewModelParameter
                {
                    ActionButtonTitle = LocalizationConstants.Keyword.Save.Localized(),
                    SelectedTabAfterBillToShipToConfirmation = CurrentTabIndex,
                    SelectionMode = BillToShipToSelectionMode.ChangeOfCurrentBillToShipToSelection,
                    WillNotReloadMainViewModelAfterSignIn = true
                });
        }

        /// <summary>
        /// Asks for confirmation. Only Ok records the sign-out event and proceeds; any other answer
        /// does nothing.
        /// </summary>
        public async Task SignOut()
        {
            if (await platformService.DisplayAlertAsync(LocalizationConstants.Keyword.SignOut.Localized(), string.Empty,
                    LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized()) ==
                AlertAction.Ok)
            {
                trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSignOut, ScreenName));
                await DoSignOut();
            }
        }

        private async Task DoSignOut()
        {
            // Uses the last known offline state; connectivity is not refreshed here.
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            // Pending add-to-cart requests are cancelled before logging out.
            if (cartLineService.AddToCartRequestsCount != 0)
            {
                cartLineService.CancelAllAddCartLineTasks();
            }

            // Order: log out, clear the session cache, then flag other pages for reload, before
            // choosing where to go next.
            await authenticationService.LogoutAsync(false);
            sessionService.ClearCache();
            CMSPagesShouldReload();

            // A null response is replaced by a default ProductSettings instance, so the check
            // below reads a non-null object.
            var productSettings = await websiteService.GetProductSettingsAsync() ?? new API.Models.ProductSettings();

            // When sign-in is required to browse, the user goes to the landing screen, which
            // returns to the account tab after sign-in.
            if (productSettings.StorefrontAccess == API.Models.StorefrontAccessConstants.SignInRequiredToBrowse)
            {
                var parameter = new LandingScreenModelParameter()
                {
                    SelectedTabAfterSignIn = TabIndex.Account,
                    SignInSelectionMode = SignInSelectionMode.Account
                };

                await navigationService.Navigate<LandingScreenModelParameter>(typeof(LandingScreenViewModel), parameter);
            }
            else
            {
                // Otherwise the page stays and reloads. Setting isInitialized makes the next
                // appearance reload again, and clearing SkipLoad lets LoadData run.
                IsLoading = true;
                isInitialized = true;
                SkipLoad = false;
                await ReloadAccountState(false).ConfigureAwait(true);
                await LoadData(true).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Updates CurrentAccountState from the authentication service. When offline it is left
        /// unchanged. An unchanged state skips the assignment unless forceReload is true, so setter
        /// overrides see only real changes or forced ones. Failures are tracked, not rethrown.
        /// </summary>
        protected async Task ReloadAccountState(bool forceReload = false)
        {
            try
            {
                RefreshOnlineStatus();
                if (IsOffline)
                {
                    return;
                }

                var currentState = await authenticationService.IsAuthenticatedAsync() ? AccountState.Autenticated : AccountState.NotAuthenticated;
                if (!forceReload && CurrentAccountState == currentState)
                {
                    return;
                }
                CurrentAccountState = currentState;
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception, null);
            }
        }

        #endregion
    }
}
