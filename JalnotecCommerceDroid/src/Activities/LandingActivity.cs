/*
 * Shows the landing screen for LandingScreenViewModel by inflating the LandingPage layout once the
 * base activity has run its own creation steps; everything else comes from BaseActivity.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
    using Android.App;
    using Android.Content.PM;
    using Android.OS;
    using MvvmCross.Platforms.Android.Presenters.Attributes;
    using Jalnotec.Commerce.Core.ViewModels.Account;

    [MvxActivityPresentation]
    [Activity(Label = "LandingActivity", MainLauncher = false, NoHistory = false, Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask)]
    public class LandingActivity : BaseActivity<LandingScreenViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LandingPage);
        }
    }
}
