/*
 * Shows the preload screen for PreloadViewModel and registers the resolved IAppLifecycleService
 * for the application's activity lifecycle callbacks. Unregistering first keeps the service from
 * being registered twice if this activity is created again. NoHistory drops the screen from the
 * back stack once it is left.
 */
using Android.App;
using Android.Content.PM;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Droid.Services.Interfaces;
using MvvmCross;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(
        Label = "PreloadActivity",
        MainLauncher = false, 
        NoHistory = true, 
        Theme = "@style/AppTheme", 
        LaunchMode = LaunchMode.SingleTop)]
    public class PreloadActivity : BaseActivity<PreloadViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.PreloadActivity);
            var lifecycleService = Mvx.IoCProvider.Resolve<IAppLifecycleService>();
            
            Application.UnregisterActivityLifecycleCallbacks(lifecycleService);
            Application.RegisterActivityLifecycleCallbacks(lifecycleService);
        }
    }
}
