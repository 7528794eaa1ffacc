/*
 * Authentication state of the account; values start at 1, so the default value 0 matches no
 * member.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    public enum AccountState
    {
        Unknown = 1,

        Autenticated = 2,

        NotAuthenticated = 3
    }
}
