/*
 * Admin sign-in screen that reuses all toolbar, binding and link behavior of SignInBaseFragment,
 * supplying only its FragmentId and a fullscreen presentation container.
 */
using Android.Runtime;
using Jalnotec.Commerce.Core.ViewModels.Settings.AdminLogin;
using Jalnotec.Commerce.Droid.Fragments.Account;
using Jalnotec.Commerce.Droid.Presenters;

namespace Jalnotec.Commerce.Droid.Fragments.Settings
{
    [FullscreenFragmentPresentation(FragmentContentId = 2131296509)]
    [Register(nameof(AdminLoginFragment))]
    public class AdminLoginFragment : SignInBaseFragment<AdminLoginViewModel>
    {
        protected override int FragmentId => 2131492900;
    }
}
