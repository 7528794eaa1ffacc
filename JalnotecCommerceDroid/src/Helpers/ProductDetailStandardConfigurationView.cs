/*
 * Options view for a product's standard configuration sections. It is built on
 * ProductDetailBasicOptionsView, supplying the row layout and the two selection callbacks. The
 * section chosen in SelectOptionHandler is kept in selectedSection and read again when
 * SelectOptionValueHandler receives an index. The two must therefore run in that order. The picked
 * option is written back to the section and raised through SelectConfigurationValueHandler.
 */
using System;
using System.Linq;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Binding.BindingContext;
using Android.Content;
using Android.Util;
using Object = Java.Lang.Object;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ProductDetailStandardConfigurationView : ProductDetailBasicOptionsView
    {
        private ProductDetailStandardConfigurationSectionViewModel selectedSection;

        public ProductDetailStandardConfigurationView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Initialize();
        }

        public ProductDetailStandardConfigurationView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
            this.Initialize();
        }

        public ProductDetailStandardConfigurationView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            this.Initialize();
        }

        public event EventHandler<Jalnotec.Commerce.API.Models.ConfigSectionOptionDto> SelectConfigurationValueHandler;

        protected override int ListItemViewId => Droid.Resource.Layout.ListItem_ProductVariants;

        private void Initialize()
        {
            // DelayBind waits until a DataContext is set before creating the binding, so the view
            // model is present when the set is applied.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ProductDetailStandardConfigurationView, ProductDetailStandardConfigurationViewModel>();
                // OptionsCount tracks the number of configuration sections.
                set.Bind(this).For(v => v.OptionsCount).To(vm => vm.Sections.Count);
                set.Apply();
            });
        }

        protected override void SelectOptionHandler(object sender, MvvmCross.ViewModels.MvxViewModel option)
        {
            // Any option that is not a configuration section is ignored and leaves no dialog open.
            this.selectedSection = option as ProductDetailStandardConfigurationSectionViewModel;
            if (this.selectedSection == null)
            {
                return;
            }

            var values = this.selectedSection.Options
                .Select(o => new ProductDetailOptionsValueHelper.OptionsValue { Title = o.Description, IsAvailable = true })
                .ToList();
            // IndexOf yields -1 when the current option is not among Options, so no row starts
            // selected.
            int selectedIndex = this.selectedSection.Options.IndexOf(this.selectedSection.SelectedOption);
            this.ShowSelectOptionValueDialog(this.selectedSection.SectionName, values, selectedIndex);
        }

        protected override void SelectOptionValueHandler(int selectedIndex)
        {
            // The dialog rows were built from this same Options list in order, so the index maps
            // straight back. For example, index 0 is the first option's Description row.
            var selected = this.selectedSection.Options[selectedIndex];
            // The section view model is updated before the event is raised, so subscribers already
            // see the new selection.
            this.selectedSection.SelectedOption = selected;
            this.SelectConfigurationValueHandler?.Invoke(this, selected);
        }
    }
}
