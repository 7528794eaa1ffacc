/*
 * Bound frame control for the add-to-cart area of a product detail screen. After inflation it caps
 * the quantity field's length and reports every text change to the view model's
 * InitiateChangeInQuantity. While attached, a click on the unit-of-measure view opens the shared
 * option dialog built from UnitOfMeasuresDisplayList. The chosen index is then mapped into
 * ProductUnitOfMeasures and raised through SelectUnitOfMeasureHandler. Both lists must therefore
 * be in the same order.
 */
using System;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;
using Object = Java.Lang.Object;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ProductDetailAddToCartView : MvxFrameControl
    {
        private EditText quantityEditText;

        public ProductDetailAddToCartView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Initialize();
        }

        public ProductDetailAddToCartView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
            this.Initialize();
        }

        public ProductDetailAddToCartView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            this.Initialize();
        }

        /// <summary>
        /// Carries the unit picked in the dialog. The view does not change the view model's
        /// SelectedUnitOfMeasure itself, so the subscriber must apply the choice.
        /// </summary>
        public event EventHandler<ProductUnitOfMeasure> SelectUnitOfMeasureHandler;

        private void Initialize()
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // May be null if the template has no such id. In that case neither the filter nor the
            // change handler is attached, and quantity edits are never forwarded.
            this.quantityEditText = (EditText)this.FindViewById(Droid.Resource.Id.quantityEditText);
            if (this.quantityEditText != null)
            {
                // Input longer than ProductQuantityTextMaxLenght characters is rejected as it is
                // typed, before TextChanged fires.
                this.quantityEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(CoreConstants.ProductQuantityTextMaxLenght) });
                this.quantityEditText.TextChanged += this.OnTextChangedHandler;
            }
        }

        private void UnitOfMeasureValueView_Click(object sender, EventArgs e)
        {
            // DataContext must be a ProductDetailAddToCartViewModel here, because the next line
            // dereferences vm without a check.
            var vm = this.DataContext as ProductDetailAddToCartViewModel;
            var values = vm.UnitOfMeasuresDisplayList
                .Select(o => new ProductDetailOptionsValueHelper.OptionsValue { Title = o, IsAvailable = true })
                .ToList();
            // IndexOf gives -1 when the current unit is not in the list. No radio starts checked,
            // and OK without a tap then reports nothing.
            var selectedIndex = vm.ProductUnitOfMeasures.IndexOf(vm.SelectedUnitOfMeasure);
            ProductDetailOptionsValueHelper.ShowSelectOptionValueDialog(
                this.Context,
                vm.UnitOfMeasurePickerTitle,
                values,
                selectedIndex,
                index =>
                {
                    // The dialog index counts rows of the display list but is used against
                    // ProductUnitOfMeasures. For example, row 2 selects the third unit of measure.
                    var selected = vm.ProductUnitOfMeasures.ElementAt(index);
                    this.SelectUnitOfMeasureHandler?.Invoke(this, selected);
                });
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            var unitOfMeasureValueView = this.FindViewById(Droid.Resource.Id.UnitOfMeasure_value_view);
            // Unlike the quantity field, this view is not null-checked, so the template must
            // contain UnitOfMeasure_value_view.
            unitOfMeasureValueView.Click += this.UnitOfMeasureValueView_Click;
        }

        protected override void OnDetachedFromWindow()
        {
            var unitOfMeasureValueView = this.FindViewById(Droid.Resource.Id.UnitOfMeasure_value_view);
            // Removing the same handler on detach prevents a second subscription when the view is
            // attached again.
            unitOfMeasureValueView.Click -= this.UnitOfMeasureValueView_Click;

            base.OnDetachedFromWindow();
        }

        private void OnTextChangedHandler(object sender, TextChangedEventArgs e)
        {
            // Need this to ensure we use the latest quantity, because the DefaultQuantity passed into the ProductDetailAddToCartViewModel constructor is not updated
            if (this.DataContext is ProductDetailAddToCartViewModel addToCartViewModel)
            {
                addToCartViewModel.InitiateChangeInQuantity(this.quantityEditText?.Text);
            }
        }
    }
}
