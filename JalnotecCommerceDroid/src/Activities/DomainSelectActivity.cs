/*
 * Sets up the domain selection screen for DomainSelectViewModel, registers the app lifecycle
 * service for activity lifecycle callbacks, and has touches on the root layout and taps on the
 * validate button run the keyboard-dismiss handler. OnDestroy removes the same handlers that
 * OnCreate adds.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
    using Android.App;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using MvvmCross.Platforms.Android.Presenters.Attributes;
    using Jalnotec.Commerce.Core.ViewModels.Settings;
    using Jalnotec.Commerce.Droid.Services.Interfaces;
    using Jalnotec.Commerce.Droid.Helpers;
    using MvvmCross;

    [MvxActivityPresentation]
    [Activity(Label = "DomainSelectActivity", MainLauncher = false, Theme = "@style/AppTheme.DomainSelect", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop)]
    public class DomainSelectActivity : BaseActivity<DomainSelectViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_domainselect);

            // If the container hands back the same instance each time, unregistering first keeps
            // that object from being registered twice when this activity is created again.
            var lifeCycleService = Mvx.IoCProvider.Resolve<IAppLifecycleService>();
            this.Application.UnregisterActivityLifecycleCallbacks(lifeCycleService);
            this.Application.RegisterActivityLifecycleCallbacks(lifeCycleService);

            var rootLayout = FindViewById<LinearLayout>(Resource.Id.domainselect_root);
            rootLayout.Touch += this.DismissKeyboardHandler;

            var button = FindViewById<Button>(Resource.Id.validateButtonId);
            button.Click += this.DismissKeyboardHandler;
        }

        protected override void OnDestroy()
        {
            // These removals mirror the subscriptions made in OnCreate and happen before base
            // teardown.
            var rootLayout = FindViewById<LinearLayout>(Resource.Id.domainselect_root);
            rootLayout.Touch -= this.DismissKeyboardHandler;

            var button = FindViewById<Button>(Resource.Id.validateButtonId);
            button.Click -= this.DismissKeyboardHandler;

            base.OnDestroy();
        }
    }
}
