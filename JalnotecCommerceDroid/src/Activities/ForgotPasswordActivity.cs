/*
 * Shows the reset-password screen and wires both the root frame and the back view to the inherited
 * keyboard-dismiss handler. Both subscriptions are removed in OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels.Account;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(
        Label = "ForgotPasswordActivity",
        MainLauncher = false,
        NoHistory = true,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
        WindowSoftInputMode = SoftInput.AdjustResize,
        Theme = "@style/AppTheme")]
    public class ForgotPasswordActivity : BaseActivity<ResetPasswordViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.ResetPasswordView);

            // Both lookups must find their views, since += on a null result throws. The same pair
            // is detached in OnDestroy so the handler does not stay attached.
            FindViewById<FrameLayout>(Resource.Id.root).Click += DismissKeyboardHandler;

            FindViewById(Resource.Id.backView).Click += DismissKeyboardHandler;

        }

        protected override void OnDestroy()
        {
            FindViewById<FrameLayout>(Resource.Id.root).Click -= DismissKeyboardHandler;
            FindViewById(Resource.Id.backView).Click -= DismissKeyboardHandler;

            base.OnDestroy();
        }
    }
}
