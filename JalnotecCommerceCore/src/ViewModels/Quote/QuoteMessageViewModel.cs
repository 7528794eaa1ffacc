/*
 * Turns one quote message into the strings a message row binds to: the sender name, the body, a
 * one-letter avatar and a formatted creation time. All four are derived in the QuoteMessage
 * setter, which Prepare calls with the navigation parameter, so assigning a new message refreshes
 * them together. A null message leaves the name and body null and the avatar and date empty.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Globalization;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteMessageViewModel : ViewModelBase<Jalnotec.Commerce.API.Models.QuoteMessage>
    {

        private Jalnotec.Commerce.API.Models.QuoteMessage quoteLine;
        public Jalnotec.Commerce.API.Models.QuoteMessage QuoteMessage
        {
            get => quoteLine;
            set
            {
                quoteLine = value;
                // Null when the message is null, and the avatar below relies on that.
                DisplayName = quoteLine?.DisplayName;
                // Add empty line to UI fixing text displayed on 2 lines only on iOS
                Body = deviceService.IsIOS ? quoteLine?.Body + " \n" : quoteLine?.Body;
                // The avatar is the first character of the display name, so a name beginning with
                // "M" gives "M". A null or empty name gives an empty string.
                AvataIcon = string.IsNullOrEmpty(DisplayName) ? string.Empty : DisplayName.Substring(0, 1);
                // "/", ":" and "tt" take the current culture's date separator, time separator and
                // AM/PM designator; hh is the 12-hour value that goes with it.
                CreatedDate = quoteLine == null ? string.Empty : quoteLine.CreatedDate.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.CurrentCulture);
                RaisePropertyChanged(() => QuoteMessage);
            }
        }

        private string avataIcon;
        public string AvataIcon
        {
            get => avataIcon;
            set
            {
                avataIcon = value;
                RaisePropertyChanged(() => AvataIcon);
            }
        }

        private string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        private string body;
        public string Body
        {
            get => body;
            set
            {
                body = value;
                RaisePropertyChanged(() => Body);
            }
        }

        private string createdDate;
        public string CreatedDate
        {
            get => createdDate;
            set
            {
                createdDate = value;
                RaisePropertyChanged(() => CreatedDate);
            }
        }

        /// <summary>
        /// Keeps no service of its own; every dependency is passed to the base class.
        /// </summary>
        public QuoteMessageViewModel(IPlatformService platformService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
        : base(websiteService, appConfigurationService, trackingService, clientService,
                deviceService, networkService, platformService, navigationService,
                cartLineService, localStorageService, settingsService)
        {
            
        }


        public override void Prepare(QuoteMessage parameter)
        {
            this.QuoteMessage = parameter;
        }
    }
}
