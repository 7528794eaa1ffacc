using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Product-detail row listing option groups (style traits, configuration sections) in its
    /// options_list. A tap on a group calls SelectOptionHandler, which typically opens the value
    /// picker through ShowSelectOptionValueDialog; the picked index comes back through
    /// SelectOptionValueHandler.
    /// </summary>
    public abstract class ProductDetailBasicOptionsView : MvxFrameControl, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Height of one option group row, in dp.
        /// </summary>
        private const float OptionRowHeightDp = 56f;

        private int optionsCount;

        protected ProductDetailBasicOptionsView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ProductDetailBasicOptionsView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        protected ProductDetailBasicOptionsView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The layout of one option group row.
        /// </summary>
        protected abstract int ListItemViewId { get; }

        /// <summary>
        /// How many option groups there are; the list is made tall enough to show them all.
        /// </summary>
        public int OptionsCount
        {
            get => this.optionsCount;
            set
            {
                this.optionsCount = value;
                if (this.FindViewById(Resource.Id.options_list) is MvxListView listView && listView.LayoutParameters != null)
                {
                    var layoutParams = listView.LayoutParameters;
                    layoutParams.Height = value * Utilities.MeasurementConverter.ConvertDpToPixels(this.Context, OptionRowHeightDp);
                    listView.LayoutParameters = layoutParams;
                }
            }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            if (this.FindViewById(Resource.Id.options_list) is MvxListView listView)
            {
                listView.ItemTemplateId = this.ListItemViewId;
                listView.OnItemClickListener = this;
            }
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            var listView = parent as MvxListView;
            var option = (listView?.Adapter as MvxAdapter)?.GetRawItem(position) as MvxViewModel;
            this.SelectOptionHandler(this, option);
        }

        protected abstract void SelectOptionHandler(object sender, MvxViewModel option);

        protected abstract void SelectOptionValueHandler(int selectedIndex);

        /// <summary>
        /// Opens the value picker; the picked index goes to SelectOptionValueHandler.
        /// </summary>
        protected void ShowSelectOptionValueDialog(string title, List<ProductDetailOptionsValueHelper.OptionsValue> values, int selectedIndex)
        {
            ProductDetailOptionsValueHelper.ShowSelectOptionValueDialog(this.Context, title, values, selectedIndex, this.SelectOptionValueHandler);
        }
    }
}
