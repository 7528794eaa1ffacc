/*
 * Shows the sign_in_biometric_fragment layout for SignInBiometricViewModel inside MainViewModel's
 * fullscreen frame. Once the view exists, OnViewCreated runs the base setup and then SetupToolbar,
 * which hides the toolbar's back button and binds its cancel button to the view model.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace Jalnotec.Commerce.Droid.Fragments.Account
{
    /// <summary>
    /// Shown fullscreen within MainViewModel's host using the default back-stack behaviour.
    /// </summary>
    [FullscreenFragmentPresentation(
        ActivityHostViewModelType = typeof(MainViewModel),
        FragmentContentId = Resource.Id.fullscreen)]
    [Register("jalnotec.commerce.droid.fragments.SignInBiometricFragment")]
    public class SignInBiometricFragment : BaseFragment<SignInBiometricViewModel>
    {
        protected override int FragmentId => Resource.Layout.sign_in_biometric_fragment;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetupToolbar();
        }

        /// <summary>
        /// The back button is always hidden, whatever HasBackButton says, leaving cancel as the
        /// only way out through the toolbar.
        /// </summary>
        private void SetupToolbar()
        {
            // The layout must hold a SignInToolbar under this id: any other view type fails the
            // cast, and a missing view fails on the next line.
            var toolbar = (SignInToolbar)View.FindViewById(Resource.Id.toolbar);
            toolbar.HasBackButton = false;

            var set = this.CreateBindingSet<SignInBiometricFragment, SignInBiometricViewModel>();
            // Only cancel is bound here. Unlike the confirmation screen, neither the title nor the
            // back-button state is bound to the view model.
            set.Bind(toolbar.cancelButton).To(vm => vm.CancelCommand);

            // The cancel binding has no effect until Apply is called.
            set.Apply();
        }
    }
}
