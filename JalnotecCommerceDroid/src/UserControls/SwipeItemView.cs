/*
 * Implements a bound frame control whose inner swipeItemLayout can be swiped away sideways. On
 * Down it records the start point; on Move it drags the layout and shows the option view on the
 * side being uncovered. On release or cancel the layout either snaps back to 0 or slides a full
 * width off-screen. WillCompleteAction carries that decision to OnAnimationEnd, which raises
 * OnSwipeActionCompleted. slidingView remembers the swiped layout so ResetView can bring it back,
 * and a near-stationary Up also raises OnClickCompleted.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.UserControls
{
    public class SwipeItemView : MvxFrameControl, View.IOnTouchListener, Animator.IAnimatorListener

    {
        /// <summary>
        /// Either option view may be null if the layout lacks it, so every visibility change checks
        /// for null first.
        /// </summary>
        protected View LeftOptionView;
        protected View RightOptionView;
        /// <summary>
        /// Set only when a swipe completes, so ResetView does nothing before the first completed
        /// swipe.
        /// </summary>
        private View slidingView;
        protected float TouchStartX;
        protected float TouchStartY;
        protected float TouchViewXDelta;
        /// <summary>
        /// Set by the release handler and cleared by OnAnimationEnd, so completion fires once per
        /// completed swipe.
        /// </summary>
        protected bool WillCompleteAction;
        /// <summary>
        /// Compared against raw touch coordinates, so the threshold is in screen pixels.
        /// </summary>
        protected const int MotionStartThreshold = 10;

        public event EventHandler OnSwipeActionCompleted;
        public event EventHandler OnClickCompleted;

        public SwipeItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public SwipeItemView(int templateId, Context context, IAttributeSet attrs) : base(templateId, context, attrs)
        {
            Initialize();
        }

        public SwipeItemView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        /// <summary>
        /// Every constructor calls this virtual method, so an override runs before the subclass's
        /// own constructor body.
        /// </summary>
        public virtual void Initialize()
        {
            
        }

        public void ResetView()
        {
            slidingView?.SetX(0);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // The listener is set on the inner swipeItemLayout, so the view passed to OnTouch is
            // that child and it is the one that moves; this control stays in place.
            FindViewById(Resource.Id.swipeItemLayout).SetOnTouchListener(this);
            LeftOptionView = FindViewById(Resource.Id.LeftOption);
            RightOptionView = FindViewById(Resource.Id.RightOption);
        }

        public virtual bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    HandleMotionDown(v, e);
                    break;
                case MotionEventActions.Move:
                    HandleMotionMove(v, e);
                    break;
                case MotionEventActions.Up:
                    var releasedX = e.RawX;
                    var releasedY = e.RawY;

                    // A tap needs both axes under the threshold. The release handler still runs
                    // afterwards and returns the nearly unmoved layout to 0.
                    if (Math.Abs(releasedX - TouchStartX) < MotionStartThreshold
                        && Math.Abs(releasedY - TouchStartY) < MotionStartThreshold)
                    {
                        OnClickCompleted?.Invoke(this, null);
                    }

                    HandleMotionUpCancelAndOutside(v, e);
                    break;
                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    HandleMotionUpCancelAndOutside(v, e);
                    break;
                default:
                    return false;
            }

            return true;
        }

        private void HandleMotionDown(View v, MotionEvent e)
        {
            TouchStartX = e.RawX;
            TouchStartY = e.RawY;
            // The offset between the view's x and the finger keeps the grab point under the finger
            // while dragging, as in ClickSwipeItemView.
            TouchViewXDelta = v.GetX() - TouchStartX;

            if (LeftOptionView != null)
            {
                LeftOptionView.Visibility = ViewStates.Visible;
            }

            if (RightOptionView != null)
            {
                RightOptionView.Visibility = ViewStates.Visible;
            }
        }
        private void HandleMotionMove(View v, MotionEvent e)
        {
            // Only horizontal distance is checked, and the target is not clamped, so the layout
            // follows the finger freely.
            if (Math.Abs(TouchStartX - e.RawX) > MotionStartThreshold) {
                // Prevent parent layouts from receiving the touch anymore
                v.Parent.RequestDisallowInterceptTouchEvent(true);

                // Move the card
                v.Animate()
                    .SetDuration(0)
                    .X(e.RawX + TouchViewXDelta)
                    .Start();

                // A negative x means the layout moved left, which uncovers the right side, so only
                // the right option is shown, and the left option is shown for the opposite case.
                if (e.RawX + TouchViewXDelta < 0)
                {
                    if (LeftOptionView != null)
                    {
                        LeftOptionView.Visibility = ViewStates.Invisible;
                    }
                    if (RightOptionView != null)
                    {
                        RightOptionView.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    if (LeftOptionView != null)
                    {
                        LeftOptionView.Visibility = ViewStates.Visible;
                    }
                    if (RightOptionView != null)
                    {
                        RightOptionView.Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        private void HandleMotionUpCancelAndOutside(View v, MotionEvent e)
        {
            var viewX = v.GetX();
            var viewWidth = v.Width;
            var finalX = 0;

            // If the card surpassed 50% of the view width, we add a momentum
            // So it will be animated till the finish of the view
            WillCompleteAction = false;

            // With a width of 400, a release at -220 exceeds 200 and slides to -400 with
            // completion pending, while a release at 150 returns to 0.
            if (Math.Abs(viewX) > viewWidth * .5)
            {
                // If the card is on the left side -- send it back to the left
                // Otherwise - send to the right axis
                finalX = viewX < 0 ? -viewWidth : viewWidth;

                // flag for callback on animation end
                WillCompleteAction = true;
                slidingView = v;
            }

            // Revert back the parent intercept to default
            v.Parent.RequestDisallowInterceptTouchEvent(false);

            // Perform the animation
            v.Animate()
                .SetListener(this)
                .SetDuration(250)
                .X(finalX)
                .Start();
        }

        public void OnAnimationCancel(Animator animation)
        {
            // no-op
        }

        /// <summary>
        /// Only the animation started after a past-half release has the flag set, and it is cleared
        /// before the event is raised.
        /// </summary>
        public void OnAnimationEnd(Animator animation)
        {
            if (WillCompleteAction)
            {
                WillCompleteAction = false;

                this.ClearAnimation();

                OnSwipeActionCompleted?.Invoke(this, null);
            }
        }

        public void OnAnimationRepeat(Animator animation)
        {
            // no-op
        }

        public void OnAnimationStart(Animator animation)
        {
            // no-op
        }
    }
}
