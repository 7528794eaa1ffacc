using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Horizontally scrolling strip of equal items: a one-row MvxGridView (horizontalGridView)
    /// inside a horizontal scroll view, made as wide as its items. Setting ItemsCount resizes it.
    /// </summary>
    public class SideScrollView : LinearLayout
    {
        private int itemsCount;

        protected SideScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The strip follows the adapter: each change of its data recounts the items.
        /// </summary>
        public SideScrollView(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter)
            : base(context, attrs)
        {
            adapter.DataSetChanged += (sender, e) => this.ItemsCount = adapter.ItemsSource.Count();
        }

        public SideScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public int ItemsCount
        {
            get => this.itemsCount;
            set
            {
                this.itemsCount = value;
                this.CalculateGridViewWidth();
            }
        }

        /// <summary>
        /// Space around each item, in dp.
        /// </summary>
        protected virtual float HorizontalSpacing => 8f;

        /// <summary>
        /// Width of one item, in dp.
        /// </summary>
        protected virtual float ItemWidth => 150f;

        /// <summary>
        /// One column per item; the grid is as wide as the items and the spaces around them.
        /// </summary>
        protected virtual void CalculateGridViewWidth()
        {
            if (this.ItemsCount == 0 || !(this.FindViewById(Resource.Id.horizontalGridView) is MvxGridView gridView))
            {
                return;
            }

            var spacing = MeasurementConverter.ConvertDpToPixels(this.Context, this.HorizontalSpacing);
            var itemWidth = MeasurementConverter.ConvertDpToPixels(this.Context, this.ItemWidth);
            gridView.SetNumColumns(this.ItemsCount);
            gridView.SetColumnWidth(itemWidth);

            var layoutParams = gridView.LayoutParameters;
            layoutParams.Width = this.ItemsCount * itemWidth + (this.ItemsCount + 1) * spacing;
            gridView.LayoutParameters = layoutParams;
        }
    }
}
