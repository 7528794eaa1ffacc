/*
 * Full-screen sign-in screen in the main activity. It supplies only its layout id, and all sign-in
 * behavior comes from SignInBaseFragment typed to SignInViewModel. Unlike the other fragments
 * here, it registers a Java name without a package prefix.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Account
{
    [FullscreenFragmentPresentation(
    ActivityHostViewModelType = typeof(MainViewModel),
    FragmentContentId = Resource.Id.fullscreen)]
    [Register("SignInFragment")]
    public class SignInFragment : SignInBaseFragment<SignInViewModel>
    {
        protected override int FragmentId => Resource.Layout.sign_in_fragment;

    }
}
