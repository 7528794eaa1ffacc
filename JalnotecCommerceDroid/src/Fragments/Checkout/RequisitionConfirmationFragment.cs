/*
 * Confirms a submitted requisition inside the main navigation host, and when the host pops back to
 * it, entries up to and including it are removed. Once the view exists, one step sets up the
 * toolbar and binds its title, and another binds the confirmation message and the continue button.
 * Each step finds its own views through View and applies its own binding set, so neither depends
 * on the other.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.Checkout.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Checkout {
    /// <summary>
    /// Shown in the main navigation host after the cart is submitted as a requisition: the site's
    /// confirmation message and a continue-shopping button.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Register("RequisitionConfirmationFragment")]
    public class RequisitionConfirmationFragment : BaseFragment<RequisitionConfirmationViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_requisition_confirmation;
        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            // Both steps read View, which has been set by the time OnViewCreated runs.
            SetupToolbar();
            SetupConfirmation();
        }

        /// <summary>
        /// Back runs the view model's close, which refreshes the cart before leaving, instead of
        /// going back through the hosting activity.
        /// </summary>
        private void SetupToolbar() {
            var toolbar = View?.FindViewById<DefaultToolbar>(Resource.Id.toolbar);
            if (toolbar != null) {
                // HasBackButton is true here, so the toolbar shows a back control whose event is
                // replaced below.
                toolbar.HasBackButton = HasBackButton;
                toolbar.HasListOptions = false;
                toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                toolbar.SetBackgroundColor(Android.Graphics.Color.White);
                toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
                toolbar.SetBackEvent((sender, e) => ViewModel?.CloseCommand.Execute());
            }

            var bindingSet = this.CreateBindingSet<RequisitionConfirmationFragment, RequisitionConfirmationViewModel>();
            // The toolbar title is bound by property name, so TitleText is resolved on the toolbar
            // at runtime.
            bindingSet.Bind(toolbar)
                .For("TitleText").To(vm => vm.Title);
            bindingSet.Apply();
        }

        /// <summary>
        /// The message and the button label both come from the view model, so this fragment holds
        /// no text of its own.
        /// </summary>
        private void SetupConfirmation() {
            var infoText = View?.FindViewById<TextView>(Resource.Id.requisition_confirmation_info);
            var continueButton = View?.FindViewById<ThemedButton>(Resource.Id.requisition_confirmation_continue_button);

            var bindingSet = this.CreateBindingSet<RequisitionConfirmationFragment, RequisitionConfirmationViewModel>();
            bindingSet.Bind(infoText).For(t => t.Text).To(vm => vm.InfoValue);
            bindingSet.Bind(continueButton).For(b => b.Text).To(vm => vm.ContinueButtonTitle);
            // Without For, MvvmCross binds the button's default click event, so a tap runs
            // ContinueCommand.
            bindingSet.Bind(continueButton).To(vm => vm.ContinueCommand);
            bindingSet.Apply();
        }
    }
}
