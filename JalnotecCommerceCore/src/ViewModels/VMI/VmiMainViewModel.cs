/*
 * Shows the vendor managed inventory home page as dynamic content of the VmiMain content type,
 * built only from the widget types listed here. On initialization it asks for location permission.
 * If permission is granted, it stores the closest VMI location as the current one; otherwise it
 * offers to open the location settings. Each time the view appears it tracks a screen view, and it
 * reloads its content once if another page, such as the location note editor, has set the reload
 * flag in the navigation state.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Jalnotec.Commerce.Core.ViewModels.VMI
{
    public class VmiMainViewModel : BaseDynamicContentViewModel
    {
        private readonly IVmiService vmiService;
        private readonly IPermissionsService permissionsService;

        protected override string ScreenName => Services.Constants.AnalyticsConstants.ScreenNameVMILocations;

        protected override string WebsitePath => @"/";

        /// <summary>
        /// Only these widget types are supported at the top level of the page; a new list is built
        /// on each access.
        /// </summary>
        protected override List<Type> SupportedTopLevelWidgetTypes => new List<Type>
        {
            typeof(CarouselWidget),
            typeof(ActionsWidget),
            typeof(ProductCarouselWidget),
            typeof(CurrentLocationWidget),
            typeof(LocationNoteWidget),
            typeof(SpacerWidget),
            typeof(HeaderWidget),
            typeof(RecentBinNoteWidget),
            typeof(PreviousOrdersWidget)
        };

        protected override ContentType? PageContentType { get; } = ContentType.VmiMain;

        public VmiMainViewModel(IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            IContentConfigurationService contentConfigurationService,
            ILocatorService locatorService,
            IAuthenticationService authenticationService,
            IAdminAuthenticationService adminAuthenticationService,
            INavigationState navigationState,
            IMvxMessenger messenger,
            ISettingsService settingsService,
            IVmiService vmiService,
            IBiometricAuthenticationService biometricAuthenticationService,
            ISessionService sessionService,
            IPermissionsService permissionsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, contentConfigurationService, locatorService, authenticationService, adminAuthenticationService, messenger, navigationState, settingsService, biometricAuthenticationService, sessionService)
        {
            this.vmiService = vmiService;
            this.permissionsService = permissionsService;
        }

        public override async Task Initialize()
        {
            // Set before base initialization so the overflow menu is off from the start.
            HasOverflowMenu = false;

            await base.Initialize();
            if (await permissionsService.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()) == PermissionStatus.Granted)
            {
                // Runs only when permission is granted, and then replaces the current VMI location
                // with the closest one on every initialization.
                VmiLocationModel vmiLocationModel = await vmiService.GetClosestVmiLocation();
                vmiService.SaveCurrentVmiLocation(vmiLocationModel);
            }
            else
            {
                var message = LocalizationConstants.Keyword.TurnOnYourLocationSettingsFor.Localized() + " " + deviceService.ApplicationName;
                var buttonClicked = await platformService.DisplayAlertAsync(string.Empty, message, LocalizationConstants.Keyword.GoToSettings.Localized(), LocalizationConstants.Keyword.Cancel.Localized()).ConfigureAwait(false);
                // A result of 0 opens the device location settings. Any other choice leaves the
                // current VMI location unchanged.
                if (buttonClicked == 0)
                {
                    platformService.GoTo(AppGoToOptions.LocationSettings);
                    return;
                }
            }                         
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            trackingService.TrackEvent(new API.Services.Interfaces.AnalyticsEvent(Services.Constants.AnalyticsConstants.EventViewScreen, ScreenName));

            // The flag is removed whether it was true or false, so one save causes at most one
            // reload.
            if (navigationState.TryGetValue(CoreConstants.VMILocationShouldReloadKey, out var locationShouldReload))
            {
                if ((bool)locationShouldReload)
                {
                    // ViewAppearing is async void, so whoever calls it does not wait for this
                    // reload to finish.
                    await LoadData();
                }

                navigationState.Remove(CoreConstants.VMILocationShouldReloadKey);
            }
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            Title = LocalizationConstants.Keyword.VendorManagedInventory.Localized();
        }
    }
}
