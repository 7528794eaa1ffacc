/*
 * Picks the app's first screen at launch. It loads product settings and remote settings, then
 * prepares the saved sign-in, language and session, and goes to the main screen, or to the landing
 * screen when browsing needs sign-in and no one is signed in. Null settings and thrown exceptions
 * both end in HandleDecisionErrorAsync, which either offers a retry that re-runs the whole
 * decision or sends the user to domain selection. IsLoading is cleared before any navigation or
 * alert.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Settings
{

	#region

	using System;
	using System.Threading.Tasks;
	using Jalnotec.Commerce.API.Models;
	using Jalnotec.Commerce.API.Services.Interfaces;
	using Jalnotec.Commerce.Core.Services.Interfaces;
	using Jalnotec.Commerce.Core.ViewModels.Account;
	using Jalnotec.Commerce.Core.ViewModels.Menu;
	using MvvmCross.Navigation;
	using Jalnotec.Commerce.Utils;

	#endregion

	public class PreloadViewModel : ViewModelBase
	{
		private readonly IAuthenticationService authenticationService;
		private readonly ISessionService sessionService;

		public PreloadViewModel(IAuthenticationService authenticationService, ISessionService sessionService, ILocalizationService localizationService, IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
		{
			this.authenticationService = authenticationService;
			this.sessionService = sessionService;
			this.localizationService = localizationService;
			HasOfflineBanner = false;
		}

		public override Task Initialize()
		{
			// The decision is started but not awaited, so Initialize completes at once and
			// failures must be handled inside DecideWhatToPresentAsync.
			DecideWhatToPresentAsync();

			return Task.FromResult(true);
		}

		private async Task DecideWhatToPresentAsync()
		{
			try
			{
				Profiler.Start("Core > PreloadViewModel > DecideWhereToGoAsync");
				IsLoading = true;

				// The online state is read before the network calls and is used only to decide
				// whether the data error popup is shown when settings come back null.
				var isOnline = networkService.IsOnline();

				var productSettings = await websiteService.GetProductSettingsAsync();
				await appConfigurationService.LoadRemoteSettings();

				if (productSettings == null)
				{
					IsLoading = false;

					// In static-domain mode this popup is skipped because HandleDecisionErrorAsync
					// shows its own retry alert instead.
					if (!appConfigurationService.ShouldUseStaticDomain && isOnline)
					{
						DisplayDataErrorPopup();
					}

					await HandleDecisionErrorAsync();
					return;
				}

				// The saved sign-in is checked first, so the session is the signed-in user's; the saved
				// language goes to it, and it is loaded, as sign-in loads it, for the screens that
				// read the current one.
				await authenticationService.IsAuthenticatedAsync();
				await localizationService.LoadCurrentLanguage();
				await sessionService.GetCurrentSession();

				if (productSettings.StorefrontAccess == StorefrontAccessConstants.SignInRequiredToBrowse)
				{
					// Sign-in is asked again here because this result picks the route.
					var isAuthenticated = await authenticationService.IsAuthenticatedAsync();

					IsLoading = false;

					if (isAuthenticated)
					{
						await navigationService.Navigate(typeof(MainViewModel));
					}
					else
					{
						// Unsigned users land on the landing screen, with Shop as the tab to open
						// after they sign in.
						await navigationService.Navigate(typeof(LandingScreenViewModel), new LandingScreenModelParameter
						{
							SelectedTabAfterSignIn = TabIndex.Shop,
							SignInSelectionMode = SignInSelectionMode.AppLaunch
						});
					}
				}
				else
				{
					IsLoading = false;

					await navigationService.Navigate(typeof(MainViewModel));
				}
			}
			catch (Exception ex)
			{
				trackingService.TrackException(ex);

				IsLoading = false;

				// As with null settings, the generic alert appears only outside static-domain
				// mode, which gets the retry alert next.
				if (!appConfigurationService.ShouldUseStaticDomain)
				{
					platformService.DisplayNoResultAlert("Error", "Something went wrong.", "OK");
				}

				await HandleDecisionErrorAsync();
			}
			finally
			{
				Profiler.Stop("Core > PreloadViewModel > DecideWhereToGoAsync");
			}
		}

		private async Task HandleDecisionErrorAsync()
		{
			if (appConfigurationService.ShouldUseStaticDomain)
			{
				var response = await platformService.DisplayAlertAsync("Error", "There was an error communicating with the server.", "Retry");

				// A response of 0 runs the whole decision again; any other response leaves the app
				// on this screen.
				if (response == 0)
				{
					await DecideWhatToPresentAsync();
				}
			}
			else
			{
				// Outside static-domain mode, a failure sends the user to choose a domain,
				// presented as the new root.
				await navigationService.Navigate(typeof(DomainSelectViewModel), new DomainSelectParameter(), MakeRootPresenterParameter());
			}
		}
	}
}
