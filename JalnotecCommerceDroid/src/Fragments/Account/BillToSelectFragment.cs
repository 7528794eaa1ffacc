/*
 * Declares the screen for choosing a billing address, shown inside the main screen's fullscreen
 * container. It sets only a layout and a back button and takes the rest from BaseFragment. The
 * Java-side name set by Register differs from the C# class name, so anything that looks up this
 * fragment by name must use the registered one.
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
    /// Replaces the fullscreen container without a back-stack entry, and a new instance is made on
    /// each presentation.
    /// </summary>
    [FullscreenFragmentPresentation(
        ActivityHostViewModelType = typeof(MainViewModel),
        FragmentContentId = Resource.Id.fullscreen,
    AddToBackStack = false,
    IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.BillToShipToSelectFragment")]
    public class BillToSelectFragment : BaseFragment<BillToAddressSelectingViewModel>
    {
        /// <summary>
        /// Reuses the shared customer-list layout; the view model supplies the billing address
        /// data.
        /// </summary>
        protected override int FragmentId => Resource.Layout.change_customer_list_fragment;

        /// <summary>
        /// Returning true asks the base fragment for a back button, as the order filter and toolbar
        /// list screens do; the CMS tab-root pages return false instead.
        /// </summary>
        protected override bool HasBackButton => true;
    }
}
