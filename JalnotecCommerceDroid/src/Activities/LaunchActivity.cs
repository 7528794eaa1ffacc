/*
 * Defines the activity presented for LaunchViewModel. MvxActivityPresentation lets the MvvmCross
 * presenter show it as its own activity, and creation only inflates its layout after base setup.
 * Unlike the other two screens, it stays in history.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Presenters.Attributes;
using Jalnotec.Commerce.Core.ViewModels;

namespace Jalnotec.Commerce.Droid.Activities
{
[MvxActivityPresentation]
[Activity(
        Label = "LaunchActivity",
        MainLauncher = false,  
        NoHistory = false, 
        Theme = "@style/AppTheme", 
        LaunchMode = LaunchMode.SingleTop)]

    public class LaunchActivity : BaseActivity<LaunchViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.LaunchActivity);
        }        
    }
}
