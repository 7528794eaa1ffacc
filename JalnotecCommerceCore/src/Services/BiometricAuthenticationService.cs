/*
 * Keeps one saved login (host domain, user name and password) in secure storage for biometric
 * sign-in, plus a per-user marker in local storage that records whether the enable-biometrics
 * prompt was shown. The secure storage keys are fixed, so enabling for one user replaces any
 * earlier user's credentials. EnableBiometricAuthentication writes the saved login and
 * LogInWithStoredCredentials replays it. DisableBiometricAuthentication and
 * LogoutWithStoredCredentials remove it, and the comparisons against the current session and host
 * decide which user and domain the login applies to.
 */
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Plugin.Color;
using Xamarin.Essentials;

namespace Jalnotec.Commerce.Core.Services
{
	public class BiometricAuthenticationService : IBiometricAuthenticationService
	{
		private const string DomainStorageKey = "domain";
		private const string UserNameStorageKey = "userName";
		private const string PasswordStorageKey = "password";
		/// <summary>
		/// The marker key is this prefix joined to host and user name with no separator, so host
		/// "h" and user "u" give "biometricOptionhu".
		/// </summary>
		private const string BiometricOptionUserKeyPrefix = "biometricOption";

		private readonly IAuthenticationService authenticationService;
		private readonly IClientService clientService;
		private readonly ISessionService sessionService;
		private readonly ISecureStorageService secureStorageService;
		private readonly ILocalStorageService localStorageService;

		public BiometricAuthenticationService(IAuthenticationService authenticationService,
			IClientService clientService,
			ISessionService sessionService,
			ISecureStorageService secureStorageService,
			ILocalStorageService localStorageService)
		{
			this.authenticationService = authenticationService;
			this.clientService = clientService;
			this.sessionService = sessionService;
			this.secureStorageService = secureStorageService;
			this.localStorageService = localStorageService;
		}

		/// <summary>
		/// A missing host or user name gives false. Any non-empty stored value counts as already
		/// seen.
		/// </summary>
		public bool HasCurrentUserSeenEnableBiometricOptionView()
		{
			var domain = clientService.Host;
			var username = sessionService.CurrentSession?.UserName;

			if (string.IsNullOrWhiteSpace(domain) || string.IsNullOrWhiteSpace(username))
			{
				return false;
			}

			var userOptionKey = BiometricOptionUserKeyPrefix + domain + username;
			var hasBeenAsked = localStorageService.Load(userOptionKey);
			return !string.IsNullOrEmpty(hasBeenAsked);
		}

		public void MarkCurrentUserAsSeenEnableBiometricOptionView()
		{
			var domain = clientService.Host;
			var username = sessionService.CurrentSession?.UserName;

			if (string.IsNullOrWhiteSpace(domain) || string.IsNullOrWhiteSpace(username))
			{
				return;
			}

			var userOptionKey = BiometricOptionUserKeyPrefix + domain + username;
			// The user name is stored only so that the value is non-empty, which is what the check
			// above tests.
			localStorageService.Save(userOptionKey, username);
		}

		public bool HasStoredCredentialsForCurrentDomain()
		{
			var currentDomain = clientService.Host;
			var storedDomain = secureStorageService.Load(DomainStorageKey);
			// The stored domain must match the current host exactly and case-sensitively, so
			// credentials saved under another host are reported as absent.
			if (string.IsNullOrWhiteSpace(storedDomain) || !storedDomain.Equals(currentDomain))
			{
				return false;
			}

			var userName = secureStorageService.Load(UserNameStorageKey);
			var password = secureStorageService.Load(PasswordStorageKey);
			return !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
		}

		/// <summary>
		/// Credentials must exist for this host and belong to the session's user, matched
		/// case-sensitively.
		/// </summary>
		public bool IsBiometricAuthenticationEnableForCurrentUser()
		{
			if (!HasStoredCredentialsForCurrentDomain())
			{
				return false;
			}

			var currentUserName = sessionService.CurrentSession.UserName;
			var storedUserName = secureStorageService.Load(UserNameStorageKey);

			return currentUserName.Equals(storedUserName);
		}

		/// <summary>
		/// Checks the password by performing a fresh login for the session's user. It does not read
		/// or change stored credentials.
		/// </summary>
		public async Task<bool> Authenticate(string password)
		{
			var currentUserName = sessionService.CurrentSession?.UserName;
			if (string.IsNullOrWhiteSpace(currentUserName))
			{
				return false;
			}

			var result = await authenticationService.LogInAsync(currentUserName, password);
			return result.success;
		}

		public bool EnableBiometricAuthentication(string password)
		{
			var currentUserName = sessionService.CurrentSession?.UserName;
			var currentDomain = clientService.Host;
			if (string.IsNullOrWhiteSpace(currentUserName) || string.IsNullOrWhiteSpace(currentDomain))
			{
				return false;
			}

			// The && chain stops at the first failed save, so later keys are not written. A
			// failure after an earlier save leaves that earlier key in place.
			return secureStorageService.Save(DomainStorageKey, currentDomain) &&
				secureStorageService.Save(UserNameStorageKey, currentUserName) &&
				secureStorageService.Save(PasswordStorageKey, password);
		}

		public bool DisableBiometricAuthentication()
		{
			// Each removal runs before the results are combined, so one failure does not skip the
			// others. The result is true only if all three succeed.
			var domainResult = secureStorageService.Remove(DomainStorageKey);
			var userResult = secureStorageService.Remove(UserNameStorageKey);
			var passwordResult = secureStorageService.Remove(PasswordStorageKey);
			return domainResult && userResult && passwordResult;
		}

		public async Task<bool> LogInWithStoredCredentials()
		{
			var storedUserName = secureStorageService.Load(UserNameStorageKey);
			var storedPassword = secureStorageService.Load(PasswordStorageKey);
			// Both stored values must be non-blank. The stored domain is not compared with the
			// current host here.
			if (string.IsNullOrWhiteSpace(storedUserName) || string.IsNullOrWhiteSpace(storedPassword))
			{
				return false;
			}

			var result = await authenticationService.LogInAsync(storedUserName, storedPassword);
			return result.success;
		}

		public void LogoutWithStoredCredentials()
		{
			var currentUserName = sessionService.CurrentSession?.UserName;
			var storedUserName = secureStorageService.Load(UserNameStorageKey);

			// Credentials are cleared only when the logged-out user is the one they belong to, so
			// logging out another user keeps them.
			if (!string.IsNullOrWhiteSpace(currentUserName)
				&& !string.IsNullOrWhiteSpace(storedUserName)
				&& currentUserName.Equals(storedUserName))
			{
				secureStorageService.Remove(DomainStorageKey);
				secureStorageService.Remove(UserNameStorageKey);
				secureStorageService.Remove(PasswordStorageKey);
			}
		}
	}
}
