/*
 * Provides two shorter forms of BaseDynamicContentViewModel so that subclasses can leave out type
 * arguments they do not use. The one-argument form fixes the result type to DefaultResult. The
 * non-generic form builds on it and fixes the parameter type to DefaultParameter, so the chain
 * runs from the non-generic form to the one-argument form to the two-argument base. Neither form
 * adds behaviour: each constructor only passes the same nineteen services up the chain. Any
 * service added to the two-argument base must therefore be passed through both constructors here.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// Fixes the result type to DefaultResult, whose only member is an IsCancel flag, and leaves
    /// the caller to choose a reference-type parameter.
    /// </summary>
    public class BaseDynamicContentViewModel<TParameter> : BaseDynamicContentViewModel<TParameter, DefaultResult>
        where TParameter : class
    {
        /// <summary>
        /// The arguments reach the two-argument base in a different order from this constructor's
        /// own parameters: settingsService moves up to follow localStorageService, and
        /// navigationState comes before messenger. When editing the call, match the base signature,
        /// not this parameter list.
        /// </summary>
        public BaseDynamicContentViewModel(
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
               IContentConfigurationService contentConfigurationService,
               ILocatorService locatorService,
               IAuthenticationService authenticationService,
               IAdminAuthenticationService adminAuthenticationService,
               IMvxMessenger messenger,
               INavigationState navigationState,
               ISettingsService settingsService,
               IBiometricAuthenticationService biometricAuthenticationService,
               ISessionService sessionService)
            : base(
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
                settingsService,
                contentConfigurationService,
                locatorService,
                authenticationService,
                adminAuthenticationService,
                navigationState,
                messenger,
                biometricAuthenticationService,
                sessionService)
        {
        }
    }

    /// <summary>
    /// Non-generic form for view models that take no real input, because DefaultParameter is an
    /// empty class.
    /// </summary>
    public class BaseDynamicContentViewModel : BaseDynamicContentViewModel<DefaultParameter>
    {
        /// <summary>
        /// Passes its parameters on unchanged and in their declared order, which is the same order
        /// the one-argument constructor above declares.
        /// </summary>
        public BaseDynamicContentViewModel(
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
               IContentConfigurationService contentConfigurationService,
               ILocatorService locatorService,
               IAuthenticationService authenticationService,
               IAdminAuthenticationService adminAuthenticationService,
               IMvxMessenger messenger,
               INavigationState navigationState,
               ISettingsService settingsService,
               IBiometricAuthenticationService biometricAuthenticationService,
               ISessionService sessionService)
            : base(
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
                contentConfigurationService,
                locatorService,
                authenticationService,
                adminAuthenticationService,
                messenger,
                navigationState,
                settingsService,
                biometricAuthenticationService,
                sessionService)
        {
        }
    }
}
