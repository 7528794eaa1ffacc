/*
 * Where sign-in was entered from, app launch or account; values start at 1.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    public enum SignInSelectionMode
    {
        AppLaunch = 1,

        Account = 2,
    }
}
