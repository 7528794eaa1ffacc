/*
 * Lets the user change the value of one of a product's style traits. All three constructors call
 * Initialize, which binds OptionsCount to the trait count so the base class sizes the list. A tap
 * stores the trait in selectedTrait and opens the picker, and SelectOptionValueHandler later reads
 * that same stored trait.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Product-detail row of style traits (e.g. colour, size): a tap on a trait opens the picker
    /// of its values, and the picked value is raised as SelectStyleTraitValueHandler.
    /// </summary>
    public class ProductDetailStyleTraitsView : ProductDetailBasicOptionsView
    {
        private ProductDetailStyleTraitViewModel selectedTrait;

        public ProductDetailStyleTraitsView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Initialize();
        }

        public ProductDetailStyleTraitsView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
            this.Initialize();
        }

        public ProductDetailStyleTraitsView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            this.Initialize();
        }

        public event EventHandler<StyleValue> SelectStyleTraitValueHandler;

        protected override int ListItemViewId => Resource.Layout.ListItem_ProductVariants;

        private void Initialize()
        {
            // DelayBind defers this until a DataContext is set, so the binding is made once the
            // view model exists.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ProductDetailStyleTraitsView, ProductDetailStyleTraitsViewModel>();
                // For example, three traits give OptionsCount 3, and the base class makes the list
                // three 56 dp rows tall.
                set.Bind(this).For(v => v.OptionsCount).To(vm => vm.StyleTraits.Count);
                set.Apply();
            });
        }

        /// <summary>
        /// Values that are not available are listed but cannot be picked.
        /// </summary>
        protected override void SelectOptionHandler(object sender, MvxViewModel option)
        {
            this.selectedTrait = option as ProductDetailStyleTraitViewModel;
            if (this.selectedTrait?.StyleValues == null)
            {
                return;
            }

            var values = this.selectedTrait.StyleValues
                .Select(v => new ProductDetailOptionsValueHelper.OptionsValue { Title = v.DisplayName, IsAvailable = v.IsAvailable })
                .ToList();
            // This is -1 when SelectedStyleValue is not among StyleValues, and the picker gets
            // that index unchanged.
            var selectedIndex = this.selectedTrait.StyleValues.IndexOf(this.selectedTrait.SelectedStyleValue);
            this.ShowSelectOptionValueDialog(this.selectedTrait.StyleTraitName, values, selectedIndex);
        }

        protected override void SelectOptionValueHandler(int selectedIndex)
        {
            // The values list built above has one entry per StyleValues item in the same order, so
            // the index maps straight back.
            var selected = this.selectedTrait.StyleValues[selectedIndex];
            this.selectedTrait.SelectedStyleValue = selected;
            // The choice is stored before the event fires, so handlers already see the new
            // SelectedStyleValue.
            this.SelectStyleTraitValueHandler?.Invoke(this, selected.StyleValue);
        }
    }
}
