namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System.Threading.Tasks;

    public interface IBiometricAuthenticationService
    {
        #region Methods

        /// <summary>
        /// Keeps track of whether the current user has already seen the offer to turn on biometric
        /// sign-in.
        /// </summary>
        bool HasCurrentUserSeenEnableBiometricOptionView();

        void MarkCurrentUserAsSeenEnableBiometricOptionView();

        bool HasStoredCredentialsForCurrentDomain();

        bool IsBiometricAuthenticationEnableForCurrentUser();

        /// <summary>
        /// Returns a task that completes with whether authentication succeeded.
        /// </summary>
        Task<bool> Authenticate(string password);

        /// <summary>
        /// Enable Biometric Authentication for the current user storing the password and username if not empty          
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        bool EnableBiometricAuthentication(string password);

        /// <summary>
        /// Disable Biometric Authentication before the user logout
        /// </summary>
        /// <returns></returns>
        bool DisableBiometricAuthentication();

        /// <summary>
        /// Logs in a user by using the current persisted device key
        /// </summary>
        Task<bool> LogInWithStoredCredentials();

        /// <summary>
        /// Logouts the user with the current persisted device key
        /// </summary>
        void LogoutWithStoredCredentials();

        #endregion
    }
}
