/*
 * A list row view that binds its inflated template to whichever of four view model types it is
 * given: cart line, quick scanner item, quote line or quote all-discount. Each branch looks up
 * child views by resource id and binds their text, visibility, colors and enabled state, then
 * applies the set. A click handler on the unit-of-measure stack is attached after inflation,
 * re-attached on attach and removed on detach. A click opens an option dialog, and the choice is
 * raised through one of two events. The bindable IsOnFocus setter focuses the quantity field after
 * a delay, opens the keyboard and tells the view model.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.OS;
using Android.Views.InputMethods;
using MvvmCross.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The row builds all its bindings in code from the DataContext type, so any template it hosts
    /// must contain the resource ids that the matching branch looks up.
    /// </summary>
    public class ListItemView : MvxFrameControl
    {
        
        /// <summary>
        /// Raised when a unit of measure is picked for a QuickScannerItemViewModel row. It carries
        /// the row's view model and the ProductUnitOfMeasure at the picked position. The row never
        /// changes the view model itself, so a subscriber must apply the choice.
        /// </summary>
        public event EventHandler<Tuple<QuickScannerItemViewModel, Jalnotec.Commerce.API.Models.ProductUnitOfMeasure>> SelectUnitOfMeasureHandler;
		/// <summary>
		/// The matching event for QuoteAllDiscountViewModel rows. It carries the row's view model
		/// and the CalculationMethod at the picked position, and leaves applying it to the
		/// subscriber.
		/// </summary>
		public event EventHandler<Tuple<QuoteAllDiscountViewModel, Jalnotec.Commerce.API.Models.CalculationMethod>> SelectCalculationMethodHandler;

        protected bool keyboardVisible;

        public ListItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public ListItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
            Initialize();
        }

        /// <summary>
        /// Each constructor, including this JNI one for a managed peer around an existing Java
        /// object, calls Initialize so the deferred bindings are registered whichever path creates
        /// the row.
        /// </summary>
        public ListItemView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        /// <summary>
        /// Registers one deferred binding callback. The branch is chosen by the runtime type of
        /// DataContext when the callback runs. A context that matches none of the four types gets
        /// no bindings at all.
        /// </summary>
        protected void Initialize()
        {
            // DelayBind holds the callback until a data context is present, so the type checks
            // below see the real view model rather than null.
            this.DelayBind(() =>
            {
                if (DataContext is CartLineViewModel)
                {
                    // The cart-line template must contain this container, because the result is
                    // used without a null check. It is hidden for every cart line.
                    FindViewById<LinearLayout>(Resource.Id.PromotionNameContainer).Visibility = ViewStates.Gone;

                    var bindingSet = this.CreateBindingSet<ListItemView, CartLineViewModel>();
                    var productName = FindViewById<TextView>(Resource.Id.ProductName);
                    bindingSet.Bind(productName).To(vm => vm.CartLine.ShortDescription);

                    var productSmallImage = FindViewById<CachedImageView>(Resource.Id.SmallProductImage);
                    bindingSet.Bind(productSmallImage).For(i => i.ImagePath).To(vm => vm.CartLine.SmallImagePath);

                    var productNumber = FindViewById<TextView>(Resource.Id.ProductNumber);
                    bindingSet.Bind(productNumber).To(vm => vm.ProductNumber);
                    // The same ProductNumber value drives both the text and the Visibility
                    // converter, so whether the view shows follows the value itself.
                    bindingSet.Bind(productNumber).For("Visibility").To(vm => vm.ProductNumber).WithConversion("Visibility");

                    var unitOfMeasure = FindViewById<TextView>(Resource.Id.UnitOfMeasure);
                    // Despite its id, this view shows ItemPromoContent, and its visibility follows
                    // that same value.
                    bindingSet.Bind(unitOfMeasure).To(vm => vm.ItemPromoContent);
                    bindingSet.Bind(unitOfMeasure).For("Visibility").To(vm => vm.ItemPromoContent).WithConversion("Visibility");

                    var productCustomerName = FindViewById<LinearLayout>(Resource.Id.ProductCustomerNameContainer);
                    bindingSet.Bind(productCustomerName).For("Visibility").To(vm => vm.CartLine.CustomerName).WithConversion("Visibility");
                    var customerName = FindViewById<TextView>(Resource.Id.ProductCustomerName);
                    bindingSet.Bind(customerName).To(vm => vm.CartLine.CustomerName);

                    var productManufacturerItem = FindViewById<LinearLayout>(Resource.Id.ProductManufacturerContainer);
                    bindingSet.Bind(productManufacturerItem).For("Visibility").To(vm => vm.CartLine.ManufacturerItem).WithConversion("Visibility");
                    var productManufacturer = FindViewById<TextView>(Resource.Id.CartLineProductManufacturer);
                    bindingSet.Bind(productManufacturer).To(vm => vm.CartLine.ManufacturerItem);

                    var productDiscount = FindViewById<TextView>(Resource.Id.DiscountValueText);
                    bindingSet.Bind(productDiscount).To(vm => vm.DiscountValueText);
                    bindingSet.Bind(productDiscount).For("Visibility").To(vm => vm.DiscountValueText).WithConversion("Visibility");

                    var productPrice = FindViewById<TextView>(Resource.Id.ProductPrice);
                    bindingSet.Bind(productPrice).To(vm => vm.PriceValueText);

                    var unitOfMeasureValue = FindViewById<TextView>(Resource.Id.UnitOfMeasureValue);
                    // The selected unit's value text passes through the converter registered as
                    // "UnitOfMeassure" before it is displayed.
                    bindingSet.Bind(unitOfMeasureValue).To(vm => vm.SelectedUnitOfMeasureValueText).WithConversion("UnitOfMeassure");

                    var qtyOrderedContainer = FindViewById<FrameLayout>(Resource.Id.QtyOrderedContainer);
                    // The container's background color comes from
                    // CartLine.HasInsufficientInventory through the QuantityColor converter.
                    bindingSet.Bind(qtyOrderedContainer).For("BackgroundColor").To(vm => vm.CartLine.HasInsufficientInventory).WithConversion("QuantityColor");

                    var qtyOrdered = FindViewById<EditText>(Resource.Id.QtyOrdered);
                    // OneWay means text typed into the field is not written back to
                    // CartLine.QtyOrdered by this binding. The displayed quantity is shaped by
                    // RemoveExtraZeroesDecimal, and the field's ContentDescription carries the
                    // line's ProductId.
                    bindingSet.Bind(qtyOrdered).To(vm => vm.CartLine.QtyOrdered).WithConversion("RemoveExtraZeroesDecimal").OneWay();
                    bindingSet.Bind(qtyOrdered).For(et => et.ContentDescription).To(vm => vm.CartLine.ProductId);
                    // Promotion items get a disabled quantity field, because the Not converter
                    // inverts IsPromotionItem. Their background comes from DisableColor.
                    bindingSet.Bind(qtyOrdered).For(et => et.Enabled).To(vm => vm.CartLine.IsPromotionItem).WithConversion("Not").OneWay();
                    bindingSet.Bind(qtyOrdered).For("BackgroundColor").To(vm => vm.CartLine.IsPromotionItem).WithConversion("DisableColor").OneWay();
                    // The length filter rejects characters typed past
                    // CoreConstants.ProductQuantityTextMaxLenght. For example, with a limit of 5,
                    // a sixth digit is dropped.
                    qtyOrdered.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(CoreConstants.ProductQuantityTextMaxLenght) });

                    var extendedPrice = FindViewById<TextView>(Resource.Id.ExtendedPrice);
                    bindingSet.Bind(extendedPrice).To(vm => vm.ExtendedPriceValueText);

                    var qtyOrdeedMessageTextView = FindViewById<TextView>(Resource.Id.QtyOrdeedMessage);
                    bindingSet.Bind(qtyOrdeedMessageTextView).To(vm => vm.InsufficientInventoryMessage);
                    // The message's visibility and text color come from the view model's
                    // HasInsufficientInventory, while the container color above reads
                    // CartLine.HasInsufficientInventory.
                    bindingSet.Bind(qtyOrdeedMessageTextView).For("Visibility").To(vm => vm.HasInsufficientInventory).WithConversion("Visibility");
                    bindingSet.Bind(qtyOrdeedMessageTextView).For("TextColor").To(vm => vm.HasInsufficientInventory).WithConversion("QuantityColor");

                    var sku = FindViewById<TextView>(Resource.Id.ProductSku);
                    // Both the ProductSku label and its value are shown or hidden by
                    // CartLine.Notes, and the value displays the Notes text.
                    bindingSet.Bind(sku).For("Visibility").To(vm => vm.CartLine.Notes).WithConversion("Visibility");
                    var skuValue = FindViewById<TextView>(Resource.Id.ProductSkuValue);
                    bindingSet.Bind(skuValue).To(vm => vm.CartLine.Notes);
                    bindingSet.Bind(skuValue).For("Visibility").To(vm => vm.CartLine.Notes).WithConversion("Visibility");

                    var brand = FindViewById<TextView>(Resource.Id.ProductBrand);
                    bindingSet.Bind(brand).To(vm => vm.CartLine.Brand.Name);
                    // The text reads Brand.Name, but visibility follows the Brand object itself.
                    bindingSet.Bind(brand).For("Visibility").To(vm => vm.CartLine.Brand).WithConversion("Visibility");

                    var availabilityContainer = FindViewById<LinearLayout>(Resource.Id.AvailabilityContainer);
                    bindingSet.Bind(availabilityContainer).For("Visibility").To(vm => vm.CartLine.Availability.Message).WithConversion("Visibility");
                    var availability = FindViewById<TextView>(Resource.Id.Availability);
                    bindingSet.Bind(availability).To(vm => vm.CartLine.Availability.Message);
                    bindingSet.Bind(availability).For("TextColor").To(vm => vm.CartLine.Availability.MessageType).WithConversion("AvailabilityColor");
                    // The availability text needs two conditions to show: the container's
                    // visibility follows the message, and this view is driven by IsLoading through
                    // InvertedVisibility.
                    bindingSet.Bind(availability).For("Visibility").To(vm => vm.IsLoading).WithConversion("InvertedVisibility");

                    // None of the bindings declared above take effect until Apply runs.
                    bindingSet.Apply();
                }
                else if (DataContext is QuickScannerItemViewModel)
                {
                    var bindingSet = this.CreateBindingSet<ListItemView, QuickScannerItemViewModel>();

                    // Binds the row's own write-only IsOnFocus to ShouldFocusOnQuantity. Each time
                    // the source becomes true, the setter schedules focusing the quantity field.
                    bindingSet.Bind(this).For("IsOnFocus").To(vm => vm.ShouldFocusOnQuantity);

                    var productName = FindViewById<TextView>(Resource.Id.ProductName);
                    bindingSet.Bind(productName).To(vm => vm.Product.ShortDescription);

                    var productSmallImage = FindViewById<CachedImageView>(Resource.Id.SmallProductImage);
                    bindingSet.Bind(productSmallImage).For(i => i.ImagePath).To(vm => vm.Product.SmallImagePath);

                    var productNumber = FindViewById<TextView>(Resource.Id.ProductNumber);
                    bindingSet.Bind(productNumber).To(vm => vm.ProductNumber);
                    bindingSet.Bind(productNumber).For("Visibility").To(vm => vm.ProductNumber).WithConversion("Visibility");

                    var productCustomerName = FindViewById<LinearLayout>(Resource.Id.ProductCustomerNameContainer);
                    bindingSet.Bind(productCustomerName).For("Visibility").To(vm => vm.Product.CustomerName).WithConversion("Visibility");
                    var customerName = FindViewById<TextView>(Resource.Id.ProductCustomerName);
                    bindingSet.Bind(customerName).To(vm => vm.Product.CustomerName);

                    var productManufacturerItem = FindViewById<LinearLayout>(Resource.Id.ProductManufacturerContainer);
                    bindingSet.Bind(productManufacturerItem).For("Visibility").To(vm => vm.Product.ManufacturerItem).WithConversion("Visibility");
                    var productManufacturer = FindViewById<TextView>(Resource.Id.CartLineProductManufacturer);
                    bindingSet.Bind(productManufacturer).To(vm => vm.Product.ManufacturerItem);

                    var productDiscount = FindViewById<TextView>(Resource.Id.DiscountValueText);
                    bindingSet.Bind(productDiscount).To(c => c.DiscountValueText);
                    bindingSet.Bind(productDiscount).For("Visibility").To(c => c.DiscountValueText).WithConversion("Visibility");

                    var productPrice = FindViewById<TextView>(Resource.Id.ProductPrice);
                    bindingSet.Bind(productPrice).To(vm => vm.PriceValueText);

                    var unitOfMeasureValue = FindViewById<TextView>(Resource.Id.UnitOfMeasureValue);
                    // Unlike the cart branch, this one shows SelectedUnitOfMeasureTitle rather
                    // than a value text.
                    bindingSet.Bind(unitOfMeasureValue).To(vm => vm.SelectedUnitOfMeasureTitle).WithConversion("UnitOfMeassure");

                    var qtyOrdered = FindViewById<EditText>(Resource.Id.QtyOrdered);
                    // The quantity field shows QuantityOrderedDisplay one-way and carries
                    // Product.Id as its ContentDescription.
                    bindingSet.Bind(qtyOrdered).To(vm => vm.QuantityOrderedDisplay).OneWay();
                    bindingSet.Bind(qtyOrdered).For(et => et.ContentDescription).To(vm => vm.Product.Id);
                    qtyOrdered?.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(CoreConstants.ProductQuantityTextMaxLenght) });

                    var progress = FindViewById<PreloadImageView>(Resource.Id.ProgressPrice);
                    // Both progress indicators follow IsLoadingPrice for their spinning state and
                    // their visibility.
                    bindingSet.Bind(progress).For(o => o.IsLoading).To(vm => vm.IsLoadingPrice);
                    bindingSet.Bind(progress).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("Visibility");

                    var progress_av = FindViewById<PreloadImageView>(Resource.Id.ProgressPrice_av);
                    bindingSet.Bind(progress_av).For(o => o.IsLoading).To(vm => vm.IsLoadingPrice);
                    bindingSet.Bind(progress_av).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("Visibility");

                    var priceContainer = FindViewById<LinearLayout>(Resource.Id.PriceContainer);
                    // The price container and the extended price are hidden while IsLoadingPrice
                    // is true and shown again when it turns false.
                    bindingSet.Bind(priceContainer).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("InvertedVisibility");

                    var extendedPrice = FindViewById<TextView>(Resource.Id.ExtendedPrice);
                    bindingSet.Bind(extendedPrice).To(vm => vm.ExtendedPriceValueText);
                    bindingSet.Bind(extendedPrice).For("Visibility").To(vm => vm.IsLoadingPrice).WithConversion("InvertedVisibility");

                    // hide unneeded ui
                    var skuView = FindViewById(Resource.Id.ProductSku) as TextView;
                    // The as-casts with null checks let templates without the SKU views pass
                    // through this step without error.
                    if (skuView != null)
                    {
                        skuView.Visibility = ViewStates.Gone;
                    }
                    var skuValueView = FindViewById(Resource.Id.ProductSkuValue) as TextView;
                    if (skuValueView != null)
                    {
                        skuValueView.Visibility = ViewStates.Gone;
                    }

                    var brand = FindViewById<TextView>(Resource.Id.ProductBrand);
                    bindingSet.Bind(brand).To(vm => vm.Product.Brand.Name);
                    bindingSet.Bind(brand).For("Visibility").To(vm => vm.Product.Brand).WithConversion("Visibility");
                    
                    // ProductItemNumber mirrors the ProductNumber view, with both text and
                    // visibility taken from ProductNumber.
                    var itemNumber = FindViewById<TextView>(Resource.Id.ProductItemNumber);
                    bindingSet.Bind(itemNumber).To(vm => vm.ProductNumber);
                    bindingSet.Bind(itemNumber).For("Visibility").To(vm => vm.ProductNumber).WithConversion("Visibility");

                    var availabilityContainer = FindViewById<LinearLayout>(Resource.Id.AvailabilityContainer);
                    // Here the container follows the ShowInventoryAvailability flag rather than
                    // the message text. The text itself is driven by IsLoadingInventory through
                    // InvertedVisibility.
                    bindingSet.Bind(availabilityContainer).For("Visibility").To(vm => vm.ShowInventoryAvailability).WithConversion("Visibility");
                    var availability = FindViewById<TextView>(Resource.Id.Availability);
                    bindingSet.Bind(availability).To(vm => vm.Availability.Message);
                    bindingSet.Bind(availability).For("TextColor").To(vm => vm.Availability.MessageType).WithConversion("AvailabilityColor");
                    bindingSet.Bind(availability).For("Visibility").To(vm => vm.IsLoadingInventory).WithConversion("InvertedVisibility");

                    bindingSet.Apply();
                }
                else if (DataContext is QuoteLineViewModel)
                {
                    var bindingSet = this.CreateBindingSet<ListItemView, QuoteLineViewModel>();

                    // Quote lines bind only the unit-of-measure value, and only when the template
                    // has that view. Its visibility follows QuoteLine.QuoteRequired through
                    // InvertedVisibility.
                    var quoteRequiredNeeded = FindViewById<TextView>(Resource.Id.UnitOfMeasureValue);
                    if (quoteRequiredNeeded != null)
                    {
                        bindingSet.Bind(quoteRequiredNeeded).To(vm => vm.SelectedUnitOfMeasureValueText).WithConversion("UnitOfMeassure");
                        bindingSet.Bind(quoteRequiredNeeded).For("Visibility")
                            .To(vm => vm.QuoteLine.QuoteRequired)
                            .WithConversion("InvertedVisibility");
                    }
                    // Apply is called even when the view was missing and nothing was bound.
                    bindingSet.Apply();

                }
                else if (DataContext is QuoteAllDiscountViewModel)
                {
                    var bindingSet = this.CreateBindingSet<ListItemView, QuoteAllDiscountViewModel>();

                    // As in the scanner branch, ShouldFocusOnQuantity drives the delayed focus
                    // logic in IsOnFocus.
                    bindingSet.Bind(this).For("IsOnFocus").To(vm => vm.ShouldFocusOnQuantity);

                    var qtyOrdered = FindViewById<EditText>(Resource.Id.QtyOrdered);

                    // The QtyOrdered field is reused to show Percent one-way, and it is capped by
                    // the same product-quantity length limit.
                    bindingSet.Bind(qtyOrdered).To(vm => vm.Percent).OneWay();
                    qtyOrdered.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(CoreConstants.ProductQuantityTextMaxLenght) });
                    bindingSet.Apply();
                }
            });
        }

        /// <summary>
        /// Runs once the template's children exist, so the unit-of-measure stack can be found and
        /// given its click handler.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            var unitOfMeasureValueView = FindViewById(Resource.Id.UnitOfMeasureValueStack);
            if (unitOfMeasureValueView != null)
            {
                unitOfMeasureValueView.Click += UnitOfMeasureValueViewClick;
            }

        }

        /// <summary>
        /// The handler is removed before it is added, which keeps exactly one subscription.
        /// Inflation gives 1, then attach gives 1 − 1 + 1 = 1. After a detach it is 0, and reattach
        /// gives 0 − 1 + 1 = 1. Removing a handler that is not subscribed does nothing.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            var unitOfMeasureValueView = FindViewById(Resource.Id.UnitOfMeasureValueStack);
            if (unitOfMeasureValueView != null)
            {
                unitOfMeasureValueView.Click -= UnitOfMeasureValueViewClick;
                unitOfMeasureValueView.Click += UnitOfMeasureValueViewClick;
            }
        }

        /// <summary>
        /// Detaches the click handler added on inflation or attach so the row does not keep a reference
        /// to itself through the child view.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            // The stack is looked up by id again, so this finds the same child the attach step
            // subscribed to as long as the template is unchanged.
            var unitOfMeasureValueView = FindViewById(Resource.Id.UnitOfMeasureValueStack);

            if (unitOfMeasureValueView != null)
            {
                unitOfMeasureValueView.Click -= UnitOfMeasureValueViewClick;
            }

            base.OnDetachedFromWindow();
        }     
        
        /// <summary>
        /// A write-only bindable property. Setting it to false does nothing, so it never clears
        /// focus, and each true value posts a separate callback.
        /// </summary>
        public bool IsOnFocus
        {
            set
            {
                if (value)
                {
                    // A Handler created with no arguments posts to the looper of the thread
                    // running the setter.
                    Handler h = new Handler();
                    // The body runs 500 ms after the setter returns, rather than inside the
                    // binding update.
                    h.PostDelayed(() =>
                    {
                        EditText qtyOrderedText = (EditText)FindViewById(Resource.Id.QtyOrdered);
                        if (qtyOrderedText != null)
                        {
                            qtyOrderedText.RequestFocus();
                            // Placing the selection at Text.Length puts the caret after the last
                            // character. For example, with "12" it lands at position 2.
                            qtyOrderedText.SetSelection(qtyOrderedText.Text.Length);
                        }

                        // The keyboard is requested with the Forced flag for the quantity field
                        // found above.
                        InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                        imm.ShowSoftInput(qtyOrderedText, ShowFlags.Forced);

                        // After focus is requested, the scanner or discount view model is told
                        // through QuantityWasFocused. Other contexts are not notified.
                        if (DataContext is QuickScannerItemViewModel quickScannerVM) {
                            quickScannerVM.QuantityWasFocused();
                        }
                        else if (DataContext is QuoteAllDiscountViewModel quoteAllDiscount)
                        {
                            quoteAllDiscount.QuantityWasFocused();
                        }

                    }, 500);
                }
            }
        }

        /// <summary>
        /// Tries QuickScannerItemViewModel first, then QuoteAllDiscountViewModel. For any other
        /// context, a click does nothing.
        /// </summary>
        private void UnitOfMeasureValueViewClick(object sender, EventArgs e)
        {
            var viewModel = DataContext as QuickScannerItemViewModel;
            if (viewModel != null)
            {
                // Every option is marked available. The dialog's index is mapped back by position,
                // so UnitOfMeasuresDisplayList and ProductUnitOfMeasures must share order and
                // length.
                var options = viewModel.UnitOfMeasuresDisplayList.Select(o => new ProductDetailOptionsValueHelper.OptionsValue() {
                    Title = o,
                    IsAvailable = true
                }).ToList();

                // IndexOf gives −1 when the selected unit is not in the list, and that value is
                // passed on unchanged as the preselected index.
                var indexToSelected = viewModel.ProductUnitOfMeasures.IndexOf(viewModel.SelectedUnitOfMeasure);
                ProductDetailOptionsValueHelper.ShowSelectOptionValueDialog(Context, viewModel.UnitOfMeasurePickerTitle,
                    options, indexToSelected, index =>
                    {
                        // Maps the picked position to the unit list. For example, with display
                        // ["Each","Case"], picking index 1 yields ProductUnitOfMeasures[1].
                        var selected = viewModel.ProductUnitOfMeasures.ElementAt(index);
                        // The tuple uses DataContext as it is when the choice is made, while the
                        // selected unit comes from the viewModel captured when the dialog opened.
                        SelectUnitOfMeasureHandler?.Invoke(this, Tuple.Create((QuickScannerItemViewModel)DataContext, selected));
                    });
            } else
            {
                var discountViewModel = DataContext as QuoteAllDiscountViewModel;
                if (discountViewModel != null)
                {
                    var options = discountViewModel.CalculationMethodList.Select(o => new ProductDetailOptionsValueHelper.OptionsValue()
                    {
                        Title = o,
                        IsAvailable = true
                    }).ToList();

                    // The calculation-method path follows the same rule: CalculationMethodList and
                    // CalculationMethods must line up position for position, and a missing
                    // selection gives −1.
                    var indexToSelected = discountViewModel.CalculationMethods.IndexOf(discountViewModel.SelectedCalculationMethod);
                    ProductDetailOptionsValueHelper.ShowSelectOptionValueDialog(Context, discountViewModel.CalculationMethodPickerTitle,
                        options, indexToSelected, index =>
                        {
                            var selected = discountViewModel.CalculationMethods.ElementAt(index);
                            // The choice is raised through SelectCalculationMethodHandler, and the
                            // subscriber is left to apply it.
                            SelectCalculationMethodHandler?.Invoke(this, Tuple.Create((QuoteAllDiscountViewModel)DataContext, selected));
                        });
                }
            }
        }
    }
}
