/*
 * Shows a grid of filter values inside a container whose height is set by hand from a row count,
 * with an optional button that switches between a three-row view and all rows. SetupList binds the
 * values, stores the count and the button flag, then sizes the container through
 * CalculateGridViewHeight, which picks ShowAllFilters or ShowLessFilters from the stored
 * isExpanded state. Both paths end in UpdateHeight, which either sets the height at once or
 * animates it, and then registers this view as the grid's item click listener, so taps raise
 * FilterValueSelectHandler with the tapped position. The button's Click handler is attached in
 * OnAttachedToWindow and removed in OnDetachedFromWindow.
 */
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Collections.Generic;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class FilterListItemView : LinearLayout, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Row height and spacing in dp; UpdateHeight converts both to pixels and multiplies each
        /// by the row count.
        /// </summary>
        private const int ItemHeightDp = 30;
        private const int VerticalSpacingDp = 8;

        private bool expandCollapseButtonVisible;
        private int itemsCount;
        /// <summary>
        /// This flag survives SetupList calls, so binding new values keeps the current expanded or
        /// collapsed state; only the button click flips it.
        /// </summary>
        private bool isExpanded;

        public int ItemsCount => itemsCount;

        public bool IsExpanded => isExpanded;

        public event EventHandler<int> FilterValueSelectHandler;

        public FilterListItemView(Context context) : base(context)
        {
        }

        public FilterListItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FilterListItemView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public void SetupList(List<FilterValueViewModel> values, bool expandCollapseButtonVisible)
        {
            // The grid is rebound to the new list and its MvxAdapter is told to refresh before the
            // height is recomputed from the new count.
            var gridView = FindViewById(Resource.Id.grid_view) as MvxGridView;
            gridView.InvalidateViews();
            gridView.ItemsSource = values;
            var adapter = gridView.Adapter as MvxAdapter;
            adapter.NotifyDataSetChanged();

            this.itemsCount = values.Count;
            this.expandCollapseButtonVisible = expandCollapseButtonVisible;

            this.CalculateGridViewHeight();
        }

        protected virtual void CalculateGridViewHeight()
        {
            // With no values, the container height and the item click listener are left as they
            // were.
            if (this.ItemsCount == 0)
            {
                return;
            }

            // Without the button, all rows are shown; with it, the stored state chooses the height
            // and the button caption, with no animation.
            if (this.expandCollapseButtonVisible)
            {
                var button = (Button)FindViewById(Resource.Id.expand_collapse_button);
                if (this.isExpanded)
                {
                    this.ShowAllFilters();
                    button.Text = this.Resources.GetString(Resource.String.Filter_Show_Less);
                }
                else
                {
                    this.ShowLessFilters();
                    button.Text = this.Resources.GetString(Resource.String.Filter_Show_More);
                }
            }
            else
            {
                this.ShowAllFilters();
            }
        }

        public void ResetSelectHandlers()
        {
            // Drops every subscriber at once, so earlier subscribers stop receiving tapped
            // positions.
            this.FilterValueSelectHandler = null;
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            this.FilterValueSelectHandler?.Invoke(this, position);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            if (FindViewById(Resource.Id.grid_view) is MvxGridView gridView)
            {
                gridView.VerticalScrollBarEnabled = false;
            }

            if (FindViewById(Resource.Id.expand_collapse_button) is Button expandButton)
            {
                expandButton.Click += this.ExpandCollapseButtonClick;
            }
        }

        protected override void OnDetachedFromWindow()
        {
            var expandButton = FindViewById(Resource.Id.expand_collapse_button) as Button;
            expandButton.Click -= this.ExpandCollapseButtonClick;
            base.OnDetachedFromWindow();
        }

        private void ExpandCollapseButtonClick(object sender, EventArgs e)
        {
            if (sender is Button button)
            {
                // Height and caption follow the state before the flip: an expanded list animates
                // down to three rows and its caption becomes the show-more text.
                if (this.isExpanded)
                {
                    this.ShowLessFilters(true);
                    button.Text = this.Resources.GetString(Resource.String.Filter_Show_More);
                }
                else
                {
                    this.ShowAllFilters(true);
                    button.Text = this.Resources.GetString(Resource.String.Filter_Show_Less);
                }

                this.isExpanded = !this.isExpanded;
            }
        }

        private void ShowAllFilters(bool animate = false)
        {
            // Rows hold two items each, rounding up: 5 items give 5/2 + 5%2 = 2 + 1 = 3 rows.
            var itemsRowCount = this.ItemsCount / 2 + this.ItemsCount % 2;
            this.UpdateHeight(itemsRowCount, animate);
        }

        private void ShowLessFilters(bool animate = false)
        {
            // This is always three rows, even when fewer rows are filled.
            this.UpdateHeight(3, animate);
        }

        private void UpdateHeight(int rowsCount, bool animate)
        {
            var spacing = MeasurementConverter.ConvertDpToPixels(Context, VerticalSpacingDp);
            var itemHeight = MeasurementConverter.ConvertDpToPixels(Context, ItemHeightDp);
            // Each row adds one item height and one spacing: 3 rows take 3 × 30 dp + 3 × 8 dp =
            // 114 dp, converted to pixels.
            var height = (int)Java.Lang.Math.Ceil(rowsCount * itemHeight + rowsCount * spacing);

            var gridView = (MvxGridView) FindViewById(Resource.Id.grid_view);
            var gridViewContainer = (FrameLayout) FindViewById(Resource.Id.grid_view_container);

            var parameters = gridViewContainer.LayoutParameters;

            if (animate)
            {
                ValueAnimator animator = this.ResizeAnimator(gridViewContainer, parameters.Height, height);
                animator.Start();

                // The final height is written and the click listener assigned once the animation
                // ends, so on this path the listener is set only after resizing finishes.
                animator.AnimationEnd += (sender, e) =>
                {
                    parameters.Height = height;
                    gridViewContainer.LayoutParameters = parameters;
                    gridView.OnItemClickListener = this;
                };
            }
            else
            {
                parameters.Height = height;
                gridViewContainer.LayoutParameters = parameters;
                gridView.OnItemClickListener = this;
            }
        }

        private ValueAnimator ResizeAnimator(View view, int fromHeight, int toHeight)
        {
            ValueAnimator animator = ValueAnimator.OfInt(fromHeight, toHeight);
            // Each frame writes the animated height into the view's layout params and reassigns
            // them, so the view is laid out again at that height.
            animator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                var value = (int)animator.AnimatedValue;
                var layoutParams = view.LayoutParameters;
                layoutParams.Height = value;
                view.LayoutParameters = layoutParams;
            };

            return animator;
        }
    }
}
