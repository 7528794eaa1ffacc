/*
 * Shows the checkout order-review section as a list of pickup, address, subtitle, text,
 * product-line and header rows, with the layout chosen by cell view-model type. Binding waits for
 * a data context. A private adapter is then attached and bound to the view model's sections
 * through the ListViewGroup converter, and the list is sized from the resulting row count. Each
 * change to the view model's ShouldReload value schedules the same recalculation half a second
 * later.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Checkout.ReviewOrder;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Checkout
{
    public class CheckoutReviewOrderFrameControl : CheckoutSectionBaseFrameControl
    {
        private int itemsCount;

        public CheckoutReviewOrderFrameControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public CheckoutReviewOrderFrameControl(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
            Initialize();
        }

        public CheckoutReviewOrderFrameControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        private void Initialize()
        {
            // This block runs once a data context exists, so the sections can be bound and then
            // counted.
            this.DelayBind(() =>
            {
                var listView = (MvxListView)this.FindViewById(Resource.Id.fragment_section_review_order_list_items);
                var reviewOrderAdapter = new ReviewOrderAdapter(Activity, (IMvxAndroidBindingContext)this.BindingContext);
                listView.Adapter = reviewOrderAdapter;

                var set = this.CreateBindingSet<CheckoutReviewOrderFrameControl, CheckoutSectionReviewOrderViewModel>();

                // Rows are Sections flattened by the ListViewGroup converter. Anything that is not
                // a FlatListCellViewModel becomes a spacer in the adapter.
                set.Bind(reviewOrderAdapter).For(o => o.ItemsSource)
                   .To(vm => vm.Sections)
                   .WithConversion("ListViewGroup", null);

                set.Bind(this).For(nameof(ShouldReload))
                    .To(vm => vm.ShouldReload);

                set.Apply();

                // Resize listview to account for fixed height items
                var viewModel = this.DataContext as CheckoutSectionReviewOrderViewModel;
                // The count is read after Apply, so it reflects the rows already pushed into
                // ItemsSource.
                CalculateContentHeight(listView, reviewOrderAdapter.ItemsSource.Count());
            });
        }

        public int ItemsCount
        {
            set => this.itemsCount = value;
        }

        public string ShouldReload
        {
            // Any bound value, null included, schedules UpdateHeight 500 ms later. The value
            // itself is never read.
            set =>
                PostDelayed(() =>
                {
                    UpdateHeight();
                }, 500);
        }

        public override void UpdateHeight()
        {
            // Resize listview to account for fixed height items
            var listView = (MvxListView)FindViewById(Resource.Id.fragment_section_review_order_list_items);
            var viewModel = this.DataContext as CheckoutSectionReviewOrderViewModel;

            // No resize happens when the data context is missing or has no sections yet.
            if (viewModel?.Sections != null)
            {
                var reviewOrderAdapterFromListView = (ReviewOrderAdapter)listView.Adapter;
                CalculateContentHeight(listView, reviewOrderAdapterFromListView.ItemsSource.Count());
            }
        }

        private class ReviewOrderAdapter : MvxAdapter
        {
            public ReviewOrderAdapter(Context context, IMvxAndroidBindingContext bindingContext): base(context, bindingContext)
            {
            }
            /// <summary>
            /// Pickup, optional-address and subtitle rows are forced to full width with
            /// wrap-content height. Text, three-line, cart-line and header rows keep their layout's
            /// own parameters.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel flatListCellViewModel)
                {
                    MvxFrameControl frameControl = null;

                    if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
                    {
                        if (flatListCellViewModel.ViewModel is PickUpLocationViewModel)
                        {
                            // Pickup rows are bound to the inner PickUpLocationViewModel, not to
                            // the flat wrapper used by the other branches.
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel.ViewModel, parent, Resource.Layout.item_list_divider_pick_up);
                            frameControl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        }
                        else if (flatListCellViewModel.ViewModel is OptionalAddressViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_divider);
                            frameControl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                ViewGroup.LayoutParams.WrapContent);
                        }
                        else if (flatListCellViewModel.ViewModel is DefaultSubtitleCellViewModel)
                        {
                            frameControl = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_subtitle);                            
                            frameControl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        }
                        else if (flatListCellViewModel.ViewModel is SimpleTextCellViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.section_checkout_item_review_order_addresses);
                        }
                        else if (flatListCellViewModel.ViewModel is ThreeLinesSubtitleCellViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_three_lines_subtitle);
                        }
                        else if (flatListCellViewModel.ViewModel is CartLine)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_mini_product_item_layout);
                        }
                        else if (flatListCellViewModel.ViewModel is CheckoutSectionReviewOrderHeaderViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_title_simple_text);
                        }

                        // frameControl starts as null, so this step requires that one of the type
                        // branches above matched.
                        if (flatListCellViewModel.ViewModel is BaseCellViewModel baseViewModel)
                        {
                            frameControl.ContentDescription = baseViewModel.TestLabel;
                        }
                    }
                    else
                    {
                        // Rows with a group title use the group divider layout, and their footer
                        // border gets an 8 dp bottom margin. The cast requires footerBorder to sit
                        // inside a LinearLayout.
                        frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_divider_group);
                        var border = frameControl.FindViewById(Resource.Id.footerBorder);
                        var borderLayoutParams = (LinearLayout.LayoutParams)border.LayoutParameters;
                        borderLayoutParams.SetMargins(0, 0, 0, MeasurementConverter.ConvertDpToPixels(this.Context, 8));
                        // The parameters are assigned back so the view applies the changed margin.
                        border.LayoutParameters = borderLayoutParams;
                    }

                    return frameControl;
                }

                // Data that is not a flat row falls back to the spacer layout.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.item_list_divider_space);
            }
        }
    }
}
