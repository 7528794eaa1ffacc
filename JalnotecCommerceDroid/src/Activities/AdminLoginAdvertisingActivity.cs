/*
 * Shows the admin login advertising screen. After the base activity setup, it inflates the
 * AdminLoginAdvertisingPage layout and sends touches on the login button to the inherited
 * DismissKeyboardHandler.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
    using Android.App;
    using Android.Content.PM;
    using Android.OS;
    using MvvmCross.Platforms.Android.Presenters.Attributes;
    using Jalnotec.Commerce.Core.ViewModels.Settings.AdminLogin;
    using Android.Views.InputMethods;
    using Android.Content;
    using Android.Views;

    [MvxActivityPresentation]
    [Activity(Label = "AdminLoginAdvertisingActivity", MainLauncher = false, Theme = "@style/AppTheme.AdminLoginAdvertising", LaunchMode = LaunchMode.SingleTask)]
    public class AdminLoginAdvertisingActivity : BaseActivity<AdminLoginAdvertisingViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AdminLoginAdvertisingPage);

            // The handler is attached after SetContentView so that FindViewById can find the
            // button in the inflated layout.
            FindViewById(Resource.Id.LoginButton).Touch += DismissKeyboardHandler;
        }
    }
}
