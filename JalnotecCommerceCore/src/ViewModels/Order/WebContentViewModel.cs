/*
 * Shows a titled web page. Prepare keeps the parameter, Initialize copies its title and address
 * into bindable properties, and the cancel command closes the screen.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    public class WebContentViewModel : ViewModelBase<WebContentViewModelParameter>
    {
        private WebContentViewModelParameter parameter;
        private string webUrl;

        /// <summary>
        /// Raises a change notification so that bindings pick up the address set in Initialize.
        /// </summary>
        public string WebUrl
        {
            get => this.webUrl;
            set
            {
                this.webUrl = value;
                this.RaisePropertyChanged(() => this.WebUrl);
            }
        }

        public WebContentViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }

        private MvxAsyncCommand cancelButtonCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public MvxAsyncCommand CancelButtonCommand => cancelButtonCommand ?? (cancelButtonCommand = new MvxAsyncCommand(this.CancelButton));

        public override void Prepare(WebContentViewModelParameter parameter)
        {
            this.parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Relies on Prepare having stored a parameter before Initialize runs, which is the
            // order the MvvmCross lifecycle uses.
            this.Title = this.parameter.Title;
            this.WebUrl = this.parameter.WebUrl;
        }

        private async Task CancelButton()
        {
            // Closes this view model through the navigation service.
            await this.navigationService.Close(this);
        }
    }
}
