/*
 * Turns a horizontal scroll view into a paging carousel whose first and last pages act as
 * wrap-around positions, with every page as wide as this view. After layout, OnGlobalLayout sizes
 * the inner grid so each column spans one view width, then jumps to page 1. When a drag ends,
 * OnTouch snaps to the nearest page and passes it to GoToCorrectPage. GoToCorrectPage animates
 * there, reports the item index through ThumbnailSelected, and silently jumps from an end page to
 * its counterpart. Page p maps to item index p - 1.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Views;
using Math = Java.Lang.Math;
using Object = Java.Lang.Object;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class InfiniteSideScrollView : SideScrollView, View.IOnTouchListener, ViewTreeObserver.IOnGlobalLayoutListener
    {
        protected InfiniteSideScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public InfiniteSideScrollView(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs, adapter)
        {
        }

        public InfiniteSideScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<int> ThumbnailSelected;

        private const int ScrollAnimationDuration = 250;

        protected override float HorizontalSpacing => 0f;

        protected override float ItemWidth => 170f;

        protected override void CalculateGridViewWidth()
        {
            if (ItemsCount == 0)
            {
                return;
            }

            // Measure(0, 0) refreshes the measured size, and each column then takes this view's
            // Width. With zero spacing, 5 items at 1000 px give a 5000 px wide grid.
            var horizontalMarginInPixels = MeasurementConverter.ConvertDpToPixels(Context, (int)HorizontalSpacing);
            Measure(0, 0);
            var itemWidth = Width;
            var galleryWidth = (int)Math.Ceil(ItemsCount * itemWidth + (ItemsCount + 1) * horizontalMarginInPixels);

            if (FindViewById(Resource.Id.horizontalGridView) is MvxGridView gridView)
            {
                gridView.SetNumColumns(ItemsCount);
                gridView.SetColumnWidth(itemWidth);

                var layoutParams = gridView.LayoutParameters;
                layoutParams.Width = galleryWidth;
                gridView.LayoutParameters = layoutParams;
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            var horizontalScrollView = (HorizontalScrollView)FindViewById(Resource.Id.horizontalScrollView);
            // Touches are taken from the inner scroll view, which does the actual scrolling.
            horizontalScrollView.SetOnTouchListener(this);
        }

        public void RegisterOnGlobalLayout()
        {
            // Must be called by the owner. The listener removes itself on its first callback, so
            // setup runs once per registration.
            ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        protected virtual void OnTouch()
        {
        }

        protected virtual void OnGlobalLayoutCallback()
        {
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Non-Up events return false, so the scroll view still handles dragging normally.
            if (e.Action != MotionEventActions.Up)
            {
                return false;
            }

            OnTouch();

            var horizontalScrollView = (HorizontalScrollView)FindViewById(Resource.Id.horizontalScrollView);
            var scrollX = horizontalScrollView.ScrollX;
            var width = Width;
            var page = scrollX / width;

            // Snaps forward once more than 40% of the next page is showing. With width 1000 and
            // scrollX 2450, the page is 2 and the remainder 450 exceeds 400, giving page 3.
            if (scrollX % width > width * 0.4f)
            {
                page++;
            }

            GoToCorrectPage(page);

            // Returning true consumes the Up, so the scroll view's own release handling does not
            // run after the snap.
            return true;
        }

        public void SelectThumbnail(int index)
        {
            // Valid indices run from 0 to ItemsCount - 3. Anything higher is ignored, and the
            // index is shifted by one to skip the leading page.
            if (index >= ItemsCount - 2)
            {
                return;
            }

            index++;

            SelectThumbnail(index, true);
        }

        protected void SelectThumbnail(int index, bool animated)
        {
            var width = Width;
            var offset = index * width;

            if (animated)
            {
                AnimateScrollViewOffset(offset);
            }
            else
            {
                var horizontalScrollView = (HorizontalScrollView)FindViewById(Resource.Id.horizontalScrollView);
                horizontalScrollView.ScrollX = offset;
            }
        }

        protected void GoToCorrectPage(int currentPage)
        {
            // Page 0 redirects to ItemsCount - 2 and the last page redirects to 1. Every other
            // page needs no jump.
            var correctPage = -1;
            if (currentPage == 0)
            {
                correctPage = ItemsCount - 2;
            }
            else if (currentPage == ItemsCount - 1)
            {
                correctPage = 1;
            }

            Action callback = null;
            var index = currentPage - 1;
            if (correctPage != -1)
            {
                index = correctPage - 1;
                // The jump runs only after the animation ends, so the user sees the end page slide
                // in before the position changes without animation.
                callback = () => SelectThumbnail(correctPage, false);
            }

            var width = Width;
            var offset = currentPage * width;

            AnimateScrollViewOffset(offset, callback);

            // Raised right away rather than on animation end, with the index of the page finally
            // shown.
            ThumbnailSelected?.Invoke(this, index);
        }

        protected void AnimateScrollViewOffset(int offset, Action callback = null)
        {
            var horizontalScrollView = (HorizontalScrollView)FindViewById(Resource.Id.horizontalScrollView);
            // The animator drives the scroll view's scrollX property from its current value to
            // offset.
            var animator = ObjectAnimator.OfInt(horizontalScrollView, "scrollX", offset);
            animator.SetDuration(ScrollAnimationDuration);
            animator.AnimationEnd += (sender, e) => callback?.Invoke();
            animator.Start();
        }

        public void OnGlobalLayout()
        {
            ViewTreeObserver.RemoveOnGlobalLayoutListener(this);

            CalculateGridViewWidth();

            // With one item or none, no page 1 exists to jump to.
            if (ItemsCount > 1)
            {
                // Posting defers the jump until the current layout pass finishes, so the grid
                // width set just above is in place.
                Post(new Java.Lang.Runnable(() =>
                {
                    SelectThumbnail(1, false);
                    OnGlobalLayoutCallback();
                }));
            }
        }
    }
}
