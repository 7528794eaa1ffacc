/*
 * Shows the credit card step of checkout. OnCreate inflates the layout, attaches an adapter to the
 * results list, and binds the view model's Sections to that adapter and its ShouldClearFocus to a
 * setter that hides the keyboard.
 */
using Android.App;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Views;

namespace Jalnotec.Commerce.Droid.Activities
{
    /// <summary>
    /// NoHistory keeps this screen off the back stack once the user leaves it.
    /// </summary>
    [Activity(Label = "CheckoutCreditCardActivity", MainLauncher = false, Theme = "@style/AppTheme",
          WindowSoftInputMode = SoftInput.AdjustPan,
          LaunchMode = Android.Content.PM.LaunchMode.SingleTop, NoHistory = true)]
    public class CheckoutCreditCardActivity : BaseActivity<CheckoutCreditCardViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // The layout must be inflated first, or FindViewById below returns null and setting
            // the adapter fails.
            SetContentView(Resource.Layout.CheckoutCreditCardView);

            var list = (MvxListView)FindViewById(Resource.Id.ccResults);
            // The list adapter shares the activity's binding context, so its rows bind against
            // CheckoutCreditCardViewModel.
            var adapter = new AddressEntryAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            list.Adapter = adapter;

            var bindingSet = this.CreateBindingSet<CheckoutCreditCardActivity, CheckoutCreditCardViewModel>();

            bindingSet.Bind(this).For("ShouldClearFocus").To(vm => vm.ShouldClearFocus);
            // Sections goes through the "ListViewGroup" converter before it reaches ItemsSource.
            bindingSet.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.Sections).WithConversion("ListViewGroup");
            // No binding takes effect until Apply runs.
            bindingSet.Apply();
        }

        public bool ShouldClearFocus
        {
            // Only true dismisses the keyboard; false does nothing, so focus is never restored
            // here.
            set { if(value)DismissKeyboard(); }
        }
    }
}
