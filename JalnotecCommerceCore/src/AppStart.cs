/*
 * Decides the first screen when the app starts and prepares the shared image loader's HTTP client.
 * The constructor stores the injected services and adds request headers to the FFImageLoading
 * configuration. NavigateToFirstViewModel then resolves a domain from local storage, or from a
 * configured static domain. With no domain it clears secure storage and opens the launch screen;
 * otherwise it points both API clients at the domain and opens the preload screen.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Utils;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using FFImageLoading;

namespace Jalnotec.Commerce.Core
{
    public class AppStart : MvxAppStart
    {
        private readonly ILocalStorageService localStorageService;
        private readonly ISecureStorageService secureStorageService;
        private readonly IClientService clientService;
        private readonly IAdminClientService adminClientService;
        private readonly IAppConfigurationService appConfigurationService;
        private readonly IMvxNavigationService navigationService;

        public AppStart(IMvxApplication application, IMvxNavigationService mvxNavigationService, IAppConfigurationService appConfigurationService, ILocalStorageService localStorageService, ISecureStorageService secureStorageService, IClientService clientService, IAdminClientService adminClientService)
            : base(application, mvxNavigationService)
        {
            this.localStorageService = localStorageService;
            this.secureStorageService = secureStorageService;
            this.clientService = clientService;
            this.appConfigurationService = appConfigurationService;
            this.navigationService = mvxNavigationService;
            this.adminClientService = adminClientService;

            // Adds the headers to the existing config's HttpClient and passes that config back to
            // Initialize, so images fetched later carry them. If Config is null this step is
            // skipped.
            var config = ImageService.Instance.Config;
            if (config != null)
            {
                config.HttpClient.DefaultRequestHeaders.Add("User-Agent", "insitemobileapp");
                config.HttpClient.DefaultRequestHeaders.Add("Accept", "*/*");
                ImageService.Instance.Initialize(config);
            }
        }

        /// <summary>
        /// The stored "DomainKey" value is the default. For example, with ShouldUseStaticDomain
        /// true and Domain "shop.example", the host becomes "shop.example". With Domain empty, the
        /// stored value is kept.
        /// </summary>
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            Profiler.Start("Core > AppStart > NavigateToFirstViewModel");
            var domain = localStorageService.Load("DomainKey");
            if (appConfigurationService.ShouldUseStaticDomain)
            {
                domain = string.IsNullOrEmpty(appConfigurationService.Domain) ? domain : appConfigurationService.Domain;
            }
            // A null or empty result means no store has been chosen yet.
            if (string.IsNullOrEmpty(domain))
            {
                // Secure storage is wiped before the launch screen, so nothing saved for an
                // earlier domain carries over.
                secureStorageService.ClearAll();

                await navigationService.Navigate<LaunchViewModel>();
            }
            else
            {
                // Both clients must have the host set before PreloadViewModel runs, because later
                // API calls go to this domain.
                clientService.Host = domain;
                adminClientService.Host = domain;

                await navigationService.Navigate<PreloadViewModel>();
            }
            Profiler.Stop("Core > AppStart > NavigateToFirstViewModel");
        }
    }
}
