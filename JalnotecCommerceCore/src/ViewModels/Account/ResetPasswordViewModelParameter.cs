namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    /// <summary>
    /// Which account's password is reset, and the user name already typed on the sign-in screen.
    /// </summary>
    public class ResetPasswordViewModelParameter
    {
        public enum AccountType
        {
            /// <summary>
            /// A storefront account, signed in from SignInViewModel.
            /// </summary>
            Standard,

            /// <summary>
            /// A content administrator account, signed in from AdminLoginViewModel.
            /// </summary>
            Admin
        }

        public AccountType Type { get; set; }

        public string UserName { get; set; }
    }
}
