/*
 * Swipeable wish list row that binds one WishListLineViewModel to its child views and turns taps
 * on its two action frames into public events. Bindings are set up through DelayBind, so they
 * apply once the row receives its view model. The action frames are found, colored and wired in
 * OnFinishInflate. Each loading placeholder shares one flag with its loaded content. The
 * placeholders use the Visibility converter and the content uses InvertedVisibility, so the two
 * alternate. Delete and add-to-cart taps are re-raised with the row itself as sender.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using static Android.Resource;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class WishListProductItemView : SwipeToClickListItemView
    {
        private FrameLayout deleteActionView;
        private FrameLayout addToCartActionView;

        /// <summary>
        /// The left swipe option is disabled for wish list rows.
        /// </summary>
        protected override bool HasLeftOption => false;

        /// <summary>
        /// Raised with this row as sender and null EventArgs, not with the tapped frame, so
        /// handlers must identify the line through the row.
        /// </summary>
        public event EventHandler OnDeleteActionClickEvent;
        public event EventHandler OnAddToCartActionClickEvent;

        public WishListProductItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public WishListProductItemView(int templateId, Context context, IAttributeSet attrs) : base(templateId, context, attrs)
        {
            Initialize();
        }

        public WishListProductItemView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.DelayBind(() =>
            {
                // The binding set is typed to WishListLineViewModel, so every path below is
                // resolved against that view model and its WishListLine.
                var bindingSet = this.CreateBindingSet<WishListProductItemView, WishListLineViewModel>();
                var textViewHeader = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_name_text_view);
                bindingSet.Bind(textViewHeader).To(vm => vm.WishListLine.ShortDescription);

                var imageView = (CachedImageView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_image_view);
                bindingSet.Bind(imageView).For(i => i.ImagePath).To(vm => vm.WishListLine.SmallImagePath);

                var skuTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_sku_text_view);
                // The SKU text and its visibility both come from ProductNumber; the Visibility
                // converter decides whether a given number shows the view.
                bindingSet.Bind(skuTextView)
                    .To(vm => vm.ProductNumber);
                bindingSet.Bind(skuTextView)
                    .For("Visibility")
                    .To(vm => vm.ProductNumber)
                    .WithConversion("Visibility");

                // Customer name and manufacturer item each have a wrapper layout whose visibility
                // follows the same string that fills the inner text view, so the label and the
                // value show or hide as one row.
                var customerNameLayout = (LinearLayout)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_customerName_layout);
                bindingSet.Bind(customerNameLayout)
                    .For("Visibility")
                    .To(vm => vm.WishListLine.CustomerName)
                    .WithConversion("Visibility");

                var customerNameTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_customerName_text);
                bindingSet.Bind(customerNameTextView)
                    .To(vm => vm.WishListLine.CustomerName);

                var manufacturerItemLayout = (LinearLayout)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_manufacturerItem_layout);
                bindingSet.Bind(manufacturerItemLayout)
                    .For("Visibility")
                    .To(vm => vm.WishListLine.ManufacturerItem)
                    .WithConversion("Visibility");

                var manufacturerItemTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_manufacturerItem_text);
                bindingSet.Bind(manufacturerItemTextView)
                    .To(vm => vm.WishListLine.ManufacturerItem);

                // The passthrough discount line shows or hides with DiscountValueText through the
                // Visibility converter.
                var passthroughDiscountTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_passthrough_text_view);
                bindingSet.Bind(passthroughDiscountTextView).To(c => c.DiscountValueText);
                bindingSet.Bind(passthroughDiscountTextView)
                  .For("Visibility")
                  .To(c => c.DiscountValueText)
                  .WithConversion("Visibility");

                var priceTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_price_text_view);
                bindingSet.Bind(priceTextView).To(vm => vm.PriceValueText);

                var unitOfMeasureTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_unit_of_measure_text_view);
                // The converter is looked up by this exact string, so its spelling must stay as
                // written.
                bindingSet.Bind(unitOfMeasureTextView).To(x => x.UnitOfMeasureText).WithConversion("UnitOfMeassure");

                var qtyEditText = (EditText)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_quantity_edit_text);
                // OneWay means quantity flows from QtyOrdered into the field only, with trailing
                // decimal zeroes trimmed by the converter, and typing does not write back through
                // this binding. ContentDescription carries the line Id. The length filter caps
                // input at ProductQuantityTextMaxLenght characters.
                bindingSet.Bind(qtyEditText).To(vm => vm.WishListLine.QtyOrdered).WithConversion("RemoveExtraZeroesDecimal").OneWay();
                bindingSet.Bind(qtyEditText).For(et => et.ContentDescription).To(vm => vm.WishListLine.Id);
                qtyEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(CoreConstants.ProductQuantityTextMaxLenght) });

                var isLoadingPriceImageView = (PreloadImageView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_isLoadig_price_image_view);
                bindingSet.Bind(isLoadingPriceImageView).For(o => o.IsLoading).To(vm => vm.IsLoadingPrice);
                bindingSet.Bind(isLoadingPriceImageView).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("Visibility");

                // The subtotal reuses IsLoadingPrice with the inverted converter, so it stays
                // hidden while the price placeholder above is shown.
                var subTotalValueView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_price_repeated_text_view);
                bindingSet.Bind(subTotalValueView).To(vm => vm.SubtotalValueText);
                bindingSet.Bind(subTotalValueView).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("InvertedVisibility");

                // Promotions have no loading flag of their own; both the placeholder and the
                // layout follow IsLoadingPrice.
                var isLoadingPromotionsImageView = (PreloadImageView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_isLoadig_promotions_image_view);
                bindingSet.Bind(isLoadingPromotionsImageView).For(o => o.IsLoading).To(vm => vm.IsLoadingPrice);
                bindingSet.Bind(isLoadingPromotionsImageView).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("Visibility");

                var promotionsLayout = (LinearLayout)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_promotions_layout);
                bindingSet.Bind(promotionsLayout).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("InvertedVisibility");

                // Inventory uses IsLoadingInventory, so it can finish loading apart from price and
                // promotions.
                var isLoadingInventoryImageView = (PreloadImageView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_isLoadig_inventory_image_view);
                bindingSet.Bind(isLoadingInventoryImageView).For(o => o.IsLoading).To(vm => vm.IsLoadingInventory);
                bindingSet.Bind(isLoadingInventoryImageView).For("Visibility").To(vm => vm.IsLoadingInventory).WithConversion("Visibility");

                var inventoryLayout = (LinearLayout)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_order_line_inventory_layout);
                bindingSet.Bind(inventoryLayout).For("Visibility").To(vm => vm.IsLoadingInventory).WithConversion("InvertedVisibility");

                // The notes container and the notes text both take their visibility from Notes.
                // The container is cast to TextView, so the layout must declare it as one.
                var notesLayout = (TextView)FindViewById(Resource.Id.wishlist_order_line_notes_layout);
                bindingSet.Bind(notesLayout).For("Visibility").To(vm => vm.WishListLine.Notes).WithConversion("Visibility");

                var notesView = (TextView)FindViewById(Resource.Id.wishlist_order_line_notes_view);
                bindingSet.Bind(notesView).To(vm => vm.WishListLine.Notes);
                bindingSet.Bind(notesView).For("Visibility").To(vm => vm.WishListLine.Notes).WithConversion("Visibility");

                var parentBrandTextView = (TextView)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wishlist_parentBrand_text);
                bindingSet.Bind(parentBrandTextView)
                    .To(vm => vm.WishListLine.Brand.Name);
                // Visibility keys off the Brand object while the text reads Brand.Name, so a line
                // without a brand hides the label instead of showing an empty name.
                bindingSet.Bind(parentBrandTextView)
                    .For("Visibility")
                    .To(vm => vm.WishListLine.Brand)
                    .WithConversion("Visibility");

                // Apply registers all the bindings above in one step; the views do not update
                // until it runs.
                bindingSet.Apply();
            });
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // The action frames are looked up, tinted from AppColors and subscribed here, after
            // inflation, because they must exist before handlers can be attached. The bindings
            // wait for the DataContext instead.
            deleteActionView = (FrameLayout)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wish_list_order_delete_line_action_frame);
            deleteActionView.SetBackgroundColor(AppColors.ButtonDeleteColor.ToNativeColor());
            deleteActionView.Click += OnDeleteActionClick;

            addToCartActionView = (FrameLayout)FindViewById(Jalnotec.Commerce.Droid.Resource.Id.wish_list_order_add_to_cart_line_action_frame);
            addToCartActionView.SetBackgroundColor(AppColors.ButtonAddColor.ToNativeColor());
            addToCartActionView.Click += OnAddToCartClick;
        }

        private void OnDeleteActionClick(object sender, EventArgs args)
        {
            OnDeleteActionClickEvent?.Invoke(this, null);
        }

        private void OnAddToCartClick(object sender, EventArgs args)
        {
            OnAddToCartActionClickEvent?.Invoke(this, null);
        }
    }
}
