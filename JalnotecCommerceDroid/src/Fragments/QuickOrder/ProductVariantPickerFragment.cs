/*
 * Shows the product variant choices as a bottom sheet bound to ProductVariantPickerViewModel.
 * After inflation the sheet's height is fixed to a share of the display height, and a touch
 * listener is set on the variants list.
 */
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using Google.Android.Material.BottomSheet;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.DroidX.Material;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.QuickOrder
{
    [Register("jalnotec.commerce.droid.fragments.ProductVariantPickerFragment")]
    public class ProductVariantPickerFragment : MvxBottomSheetDialogFragment<ProductVariantPickerViewModel>
    {
        private int MaxHeight
        {
            get
            {
                // The metrics are filled only when Context is an Activity with a window manager
                // and display.
                DisplayMetrics metrics = new DisplayMetrics();
                (this.Context as Android.App.Activity)?.WindowManager?.DefaultDisplay?.GetMetrics(metrics);
                // For example, a display 2000 pixels tall with the 0.6 coefficient gives 1200.
                return (int)(metrics.HeightPixels * this.ScreenHeightCoverageCoefficient);
            }
        }

        private float ScreenHeightCoverageCoefficient { get; set; } = 0.6f;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The binding inflate makes the layout's bindings use this fragment's view model. The
            // view from the base call is not used.
            return this.BindingInflate(Resource.Layout.layout_product_variant_picker, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The width fills the sheet and the height is fixed at MaxHeight, so the sheet
            // covers only part of the screen.
            FrameLayout.LayoutParams layoutParameter = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, this.MaxHeight);
            view.LayoutParameters = layoutParameter;

            (View.FindViewById(Resource.Id.list_view_variants) as MvxListView).SetOnTouchListener(new ListViewConsumeSwipeDownOnTouchListener());
        }
    }
}
