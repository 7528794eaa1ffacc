/*
 * Runs the checkout screen. It inflates the checkout layout and passes section-expansion events
 * from the expandable section list to the view model. MvvmCross bindings push two view-model
 * values into the write-only CheckoutState and IsContinueEnabled properties. The expansion handler
 * is attached in OnCreate and detached in OnDestroy through the same view lookup.
 */
using Android.App;
using Android.Views;
using Jalnotec.Commerce.Core.ViewModels.Checkout;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(Label = "CheckoutActivity", MainLauncher = false, Theme = "@style/AppTheme",
          WindowSoftInputMode = SoftInput.AdjustPan,
          LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class CheckoutActivity : BaseActivity<CheckoutViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.CheckoutView);

            // Activity is assigned before subscribing, and the event's int argument goes straight
            // to the view model as the section to select.
            var list = (ExpandableSectionListView)this.FindViewById(Resource.Id.expandableCheckoutSectionList);
            list.Activity = this;
            list.DidExpandSectionHandler += ListViewDidExpandSectionHandler;

            var bindingSet = this.CreateBindingSet<CheckoutActivity, CheckoutViewModel>();
            // These targets are bound by string name, so the names must match the property setters
            // below exactly.
            bindingSet.Bind(this).For("CheckoutState").To(vm => vm.CurrentCheckoutState);
            bindingSet.Bind(this).For("IsContinueEnabled").To(vm => vm.IsContinueEnabled);
            bindingSet.Apply();
        }

        protected override void OnDestroy()
        {
            var list = (ExpandableSectionListView)this.FindViewById(Resource.Id.expandableCheckoutSectionList);
            list.DidExpandSectionHandler -= ListViewDidExpandSectionHandler;

            base.OnDestroy();
        }

        private void ListViewDidExpandSectionHandler(object sender, int e)
        {
            // The null-conditional call means an event raised while no view model is attached does
            // nothing.
            ViewModel?.ViewSelectSection(e);
        }

        public CheckoutViewModel.CheckoutState CheckoutState
        {
            set
            {
                // Only OrderPlaced changes the UI, and nothing here hides the confirmation layout
                // again once it is shown.
                if (value == CheckoutViewModel.CheckoutState.OrderPlaced)
                {
                    FindViewById(Resource.Id.confirmationMessageLayout).Visibility = ViewStates.Visible;
                }
            }
        }

        public bool IsContinueEnabled
        {
            set
            {
                var button = (ThemedButton)FindViewById(Resource.Id.button);
                if (button != null)
                {
                    // The change is posted to the button's queue, so it runs on the UI thread
                    // after work already queued there; if the button is not found, the value is
                    // dropped.
                    button.Post(new Java.Lang.Runnable(() =>
                        {
                            button.Enabled = value;
                        }));
                }
            }
        }
    }
}
