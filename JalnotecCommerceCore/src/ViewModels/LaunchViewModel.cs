/*
 * Backs the first-run launch screen, exposing localized header, description, website and sign-in
 * texts plus two commands for the view to bind. The texts are filled in by ReloadLocalization,
 * which the base class calls when the view appears and the current language differs from the last
 * one it saw. VisitWebsiteCommand opens a fixed web address through the platform service, and
 * SignInCommand navigates to domain selection.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    public class LaunchViewModel : ViewModelBase
    {
        private string headerText;

        private string descriptionText;

        private string visitWebsiteText;

        private MvxCommand visitWebsiteCommand;

        private string signInText;

        private MvxAsyncCommand signInCommand;

        /// <summary>
        /// Passed through Uri once per instance, so the stored text is the absolute, normalized
        /// form of the address rather than the literal as typed.
        /// </summary>
        private readonly string visitWebsiteUri = new Uri("https://www.vendor.example/products/capabilities/native-mobile-app-add-on-b2b/").AbsoluteUri;

        public string HeaderText
        {
            get { return headerText; }

            set
            {
                headerText = value;
                RaisePropertyChanged(() => HeaderText);
            }
        }

        public string DescriptionText
        {
            get { return descriptionText; }

            set
            {
                descriptionText = value;
                RaisePropertyChanged(() => DescriptionText);
            }
        }

        public string VisitWebsiteText
        {
            get { return visitWebsiteText; }

            set
            {
                visitWebsiteText = value;
                RaisePropertyChanged(() => VisitWebsiteText);
            }
        }

        public MvxCommand VisitWebsiteCommand
        {
            get
            {
                // Created on first read and cached, so every binding receives the same command
                // instance.
                visitWebsiteCommand = visitWebsiteCommand ?? new MvxCommand(VisitWebsite);
                return visitWebsiteCommand;
            }
        }

        public string SignInText
        {
            get { return signInText; }

            set
            {
                signInText = value;
                RaisePropertyChanged(() => SignInText);
            }
        }

        public MvxAsyncCommand SignInCommand
        {
            get
            {
                signInCommand = signInCommand ?? new MvxAsyncCommand(SignIn);
                return signInCommand;
            }
        }

        /// <summary>
        /// A public field rather than a property, so changing it raises no change notification; it
        /// starts as true.
        /// </summary>
        public bool IsUseDefaultColor = true;

        public LaunchViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }

        public override async Task Initialize()
        {
            // The base IsLoading setter sets DataLoaded on a true-to-false transition, so this
            // pair also marks the screen as loaded; base.Initialize runs between the two
            // assignments.
            IsLoading = true;
            await base.Initialize();
            IsLoading = false;
        }

        /// <summary>
        /// Replaces the base behaviour, so this screen never loads the site alert messages on a
        /// language change. The keyword texts are localized before they are assigned.
        /// </summary>
        protected override void ReloadLocalization()
        {
            HeaderText = LocalizationConstants.Keyword.FirstTimeWelcome.Localized();
            VisitWebsiteText = LocalizationConstants.Keyword.VisitWebsite.Localized();
            SignInText = LocalizationConstants.Keyword.SignInPrompt.Localized();
            // Unlike the three keyword texts, the description is a constant default assigned as it
            // is, with no localization and no site message lookup.
            DescriptionText = SiteMessageConstants.DefaultMobileAppLaunchAppDescription;
        }

        private void VisitWebsite()
        {
            platformService.DisplayUrl(visitWebsiteUri);
        }

        private async Task SignIn()
        {
            // Opens DomainSelectViewModel with CanCancel set to true; the command completes once
            // the navigation call returns.
            await navigationService.Navigate<DomainSelectParameter>(typeof(DomainSelectViewModel), new DomainSelectParameter { CanCancel = true });
        }
    }
}
