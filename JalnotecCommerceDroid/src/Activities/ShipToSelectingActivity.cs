/*
 * Shows the ship-to selection screen. It inflates the layout and binds the frame control's
 * DataContext to the activity's view model.
 */
using Android.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(Label = "ShipToSelectingActivity", MainLauncher = false, Theme = "@style/AppTheme",
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class ShipToSelectingActivity : BaseActivity<ShipToAddressExclusiveSelectingViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.ShipToSelectingView);

            var shipFrameLayout = FindViewById<MvxFrameControl>(Resource.Id.shipToContainer);

            var bindingSet = this.CreateBindingSet<ShipToSelectingActivity, ShipToAddressExclusiveSelectingViewModel>();
            // To(vm => vm) binds the view model object itself rather than one of its properties,
            // so the frame's content binds against the same view model as the activity.
            bindingSet.Bind(shipFrameLayout).For(o => o.DataContext).To(vm => vm);
            bindingSet.Apply();
        }
    }
}
