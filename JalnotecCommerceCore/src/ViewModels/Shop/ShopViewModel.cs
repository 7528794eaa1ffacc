/*
 * Configures the shop tab as a dynamic content page: which top-level widget types it accepts, its
 * root website path "/", its Shop content type, and that it handles the quick-order quick action.
 * Initialize sets the title and an error view whose retry calls LoadData(true, true), then lets
 * the base do the loading. The ShopShouldReloadKey flag, which the languages screen sets after a
 * language change, is consumed once. ReloadLocalization reads it, or ViewAppearing reads it before
 * the page is initialized, and it decides SkipLoad. Each appearance tracks a screen-view event and
 * stops the "Startup" profiler measurement.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Jalnotec.Commerce.Core.ViewModels.Shop
{
    public class ShopViewModel : BaseDynamicContentViewModel
    {
        protected override string ScreenName => AnalyticsConstants.ScreenNameShop;
        protected override TabIndex CurrentTabIndex => TabIndex.Shop;

        /// <summary>
        /// Builds a new list on every read, so callers cannot change the set the next reader sees.
        /// </summary>
        protected override List<Type> SupportedTopLevelWidgetTypes =>
            new List<Type>
            {
                typeof(CarouselWidget),
                typeof(ActionsWidget),
                typeof(ProductCarouselWidget),
                typeof(SearchHistoryWidget),
                typeof(SpacerWidget),
                typeof(HeaderWidget),
                typeof(PreviousOrdersWidget)
            };

        protected override string WebsitePath { get; } = "/";
        protected override bool ShouldHandlingQuickOrderQuickAction { get; } = true;
        protected override ContentType? PageContentType { get; } = ContentType.Shop;

        public ShopViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, IContentConfigurationService contentConfigurationService, ILocatorService locatorService, IAuthenticationService authenticationService, IAdminAuthenticationService adminAuthenticationService, INavigationState navigationState, IMvxMessenger messenger, ISettingsService settingsService, IBiometricAuthenticationService biometricAuthenticationService, ISessionService sessionService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, contentConfigurationService, locatorService, authenticationService, adminAuthenticationService, messenger, navigationState, settingsService, biometricAuthenticationService, sessionService)
        {
        }

        public override async Task Initialize()
        {
            Title = LocalizationConstants.Keyword.ShopTitle.Localized();
            HasOverflowMenu = true;
            // Created before base.Initialize, and it must exist before ReloadLocalization runs,
            // since that method writes its message without a null check.
            ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(() => LoadData(true, true)),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingShop.Localized()
            };

            await base.Initialize();
        }

        protected override async void ReloadLocalization()
        {
            // A true flag clears SkipLoad, a false flag sets it, and a missing flag leaves it
            // unchanged. The key is removed so one language change affects one reload. This
            // happens before the base call so the value is already in place when the base reload
            // runs.
            if (navigationState.TryGetValue(CoreConstants.ShopShouldReloadKey, out var shouldReload))
            {
                SkipLoad = !(bool)shouldReload;
                navigationState.Remove(CoreConstants.ShopShouldReloadKey);
            }

            base.ReloadLocalization();

            Title = LocalizationConstants.Keyword.ShopTitle.Localized();
            ErrorLoadingViewModel.DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingShop.Localized();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
            Profiler.Stop("Startup");
        }

        public override void ViewAppearing()
        {
            // Only before initialization. A true flag sets isInitialized, clears SkipLoad and sets
            // IsLoading before the base call. A false flag leaves isInitialized false and sets
            // SkipLoad, so a later flag can still be consumed here. The key is removed in both
            // cases.
            if (!isInitialized && navigationState.TryGetValue(CoreConstants.ShopShouldReloadKey, out var shouldReload))
            {
                navigationState.Remove(CoreConstants.ShopShouldReloadKey);
                var shouldReloadBool = (bool)shouldReload;
                isInitialized = shouldReloadBool;
                SkipLoad = !shouldReloadBool;
                IsLoading = shouldReloadBool;
            }

            base.ViewAppearing();
        }
    }
}
