using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.UserControls;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// List row that follows a horizontal drag: released past half its width it slides off and
    /// raises OnSwipeActionCompleted, a tap raises OnClickCompleted (SwipeItemView's behaviour).
    /// A quick-order product row also lets the user pick a unit of measure: a tap on its
    /// UnitOfMeasure_value_view opens the unit picker and the choice is raised as
    /// SelectUnitOfMeasureHandler.
    /// </summary>
    public class SwipeToListItemView : SwipeItemView
    {
        public SwipeToListItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SwipeToListItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        public SwipeToListItemView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<Tuple<QuickScannerItemViewModel, ProductUnitOfMeasure>> SelectUnitOfMeasureHandler;

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // Rows without a unit view (every row that is not a quick-order product) skip this.
            var unitOfMeasureValueView = this.FindViewById(Resource.Id.UnitOfMeasure_value_view);
            if (unitOfMeasureValueView != null)
            {
                unitOfMeasureValueView.Click -= this.UnitOfMeasureValueViewClick;
                unitOfMeasureValueView.Click += this.UnitOfMeasureValueViewClick;
            }
        }

        /// <summary>
        /// The picker rows come from UnitOfMeasuresDisplayList and the choice is taken from
        /// ProductUnitOfMeasures at the same index, so both lists are in the same order.
        /// </summary>
        private void UnitOfMeasureValueViewClick(object sender, EventArgs e)
        {
            if (!(this.DataContext is QuickScannerItemViewModel item) || item.ProductUnitOfMeasures == null)
            {
                return;
            }

            var values = item.UnitOfMeasuresDisplayList
                .Select(o => new ProductDetailOptionsValueHelper.OptionsValue { Title = o, IsAvailable = true })
                .ToList();
            var selectedIndex = item.ProductUnitOfMeasures.IndexOf(item.SelectedUnitOfMeasure);
            ProductDetailOptionsValueHelper.ShowSelectOptionValueDialog(
                this.Context,
                item.UnitOfMeasurePickerTitle,
                values,
                selectedIndex,
                index =>
                {
                    var selected = item.ProductUnitOfMeasures.ElementAt(index);
                    this.SelectUnitOfMeasureHandler?.Invoke(this, Tuple.Create(item, selected));
                });
        }
    }
}
