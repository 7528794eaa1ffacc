/*
 * Implements a list row that the user drags sideways to reveal an action area no wider than the
 * measured RightOptionView. On release it snaps either fully open or closed. A press with little
 * horizontal movement raises OnItemClick, and tapping actionLayout reports ActionClicked through
 * OnActionStateChange. movedView ties the steps together: the Move handler sets it once a drag
 * starts, TouchEnded uses it to snap the row, and EndAction animates it back to 0 and clears it.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Jalnotec.Commerce.Droid.UserControls
{
    public class ClickSwipeItemView : Helpers.SwipeToListItemView
    {
        /// <summary>
        /// When this is false, only targets at or left of 0 are applied, so the row can be dragged
        /// only leftward to reveal the right option.
        /// </summary>
        protected virtual bool HasLeftOption { get; } = true;
        /// <summary>
        /// Set from RightOptionView's measured width on each Down; it caps how far the row may move
        /// in either direction.
        /// </summary>
        private int actionMaxWidth;
        /// <summary>
        /// A null value means no drag is in progress and there is nothing for TouchEnded or
        /// EndAction to animate.
        /// </summary>
        private View movedView;

        public event EventHandler OnItemClick;
        public event EventHandler<ActionState> OnActionStateChange;

        public ClickSwipeItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ClickSwipeItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        public ClickSwipeItemView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            var actionlayout = FindViewById(Resource.Id.actionLayout);
            // Removing before adding keeps exactly one subscription when OnFinishInflate and
            // OnAttachedToWindow both run.
            actionlayout.Click -= ActionClick;
            actionlayout.Click += ActionClick;

            // Measuring with unspecified specs gives RightOptionView a MeasuredWidth before
            // layout, and the Down handler reads that width.
            RightOptionView.Measure(0, 0);
        }

        public override bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    actionMaxWidth = RightOptionView.MeasuredWidth;
                    TouchStartX = e.RawX;
                    // The delta keeps the grab point under the finger: if the view is at x 0 and
                    // the finger at 300, the delta is -300, and a finger at 250 places the view at
                    // -50.
                    TouchViewXDelta = v.GetX() - TouchStartX;

                    LeftOptionView.Visibility = ViewStates.Visible;
                    RightOptionView.Visibility = ViewStates.Visible;
                    break;
                case MotionEventActions.Move:

                    if (Math.Abs(TouchStartX - e.RawX) > MotionStartThreshold)
                    {
                        // This fires on every Move event past the threshold, not just once per
                        // drag.
                        OnActionStateChange?.Invoke(this, ActionState.ActionRevealPossible);

                        movedView = v;

                        // Prevent parent layouts from receiving the touch anymore
                        v.Parent.RequestDisallowInterceptTouchEvent(true);

                        var futureMove = e.RawX + TouchViewXDelta;
                        if (HasLeftOption || futureMove <= 0)
                        {
                            // Movement is applied only while the view sits within the action
                            // width, and the target is clamped to it: with a width of 120 and a
                            // delta of -300, a finger at 100 gives -200, which is clamped to -120.
                            if (Math.Abs(v.GetX()) <= actionMaxWidth)
                            {
                                var direction = Math.Sign(e.RawX + TouchViewXDelta);
                                if (Math.Abs(e.RawX + TouchViewXDelta) > actionMaxWidth)
                                {
                                    futureMove = direction * actionMaxWidth;
                                }

                                // Move the card
                                v.Animate()
                                    .SetDuration(0)
                                    .X(futureMove)
                                    .Start();
                            }
                        }
                    }

                    break;
                case MotionEventActions.Up:

                    // A release within the threshold counts as a tap; any row left open is first
                    // animated shut, then OnItemClick is raised.
                    if (Math.Abs(TouchStartX - e.RawX) < MotionStartThreshold)
                    {
                        v.Parent.RequestDisallowInterceptTouchEvent(false);
                        EndAction();
                        OnItemClick?.Invoke(this, null);

                        return true;
                    }

                    // After a real drag, the row snaps to fully open or closed.
                    TouchEnded();
                    break;
                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    TouchEnded();
                    break;
                default:
                    // Other actions are not consumed, so they pass on to other handlers.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when nothing was dragged; otherwise it closes the row over 150 ms and
        /// clears movedView, so an immediate second call returns false.
        /// </summary>
        public bool EndAction()
        {
            if (movedView == null)
            {
                return false;
            }

            //reset the function actions
            movedView.Parent.RequestDisallowInterceptTouchEvent(false);

            // Perform the animation back
            movedView.Animate()
                .SetListener(this)
                .SetDuration(150)
                .X(0)
                .Start();
            movedView = null;
            return true;
        }

        /// <summary>
        /// With a width of 120, a release at -70 exceeds half (60) and snaps to -120 with
        /// ActionRevealed, while -50 snaps back to 0 with ActionHidden. movedView stays set, so a
        /// later EndAction can close an open row.
        /// </summary>
        private void TouchEnded()
        {
            if (movedView == null)
                return;

            // We were moving the card around

            var viewX = movedView.GetX();
            var finalX = 0;

            // If the card surpassed 50% of the action width, we add a momentum
            // So it will be animated till the finish of the action
            if (Math.Abs(viewX) > actionMaxWidth * .5)
            {
                // If the card is on the left side -- send it back to the left
                // Otherwise - send to the right axis
                finalX = viewX < 0 ? -actionMaxWidth : actionMaxWidth;

                OnActionStateChange?.Invoke(this, ActionState.ActionRevealed);
            }
            else
            {
                OnActionStateChange?.Invoke(this, ActionState.ActionHidden);
            }

            // Revert back the parent intercept to default
            movedView.Parent.RequestDisallowInterceptTouchEvent(false);

            // Perform the animation
            movedView.Animate()
                .SetListener(this)
                .SetDuration(150)
                .X(finalX)
                .Start();
        }

        protected override void OnDetachedFromWindow()
        {
            // Unsubscribing here avoids keeping a handler on a detached view; OnAttachedToWindow adds
            // it again if the row is attached once more.
            FindViewById(Resource.Id.actionLayout).Click -= ActionClick;
            base.OnDetachedFromWindow();
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Same remove-then-add pattern as OnFinishInflate, so reattaching does not double the
            // handler.
            var actionlayout = FindViewById(Resource.Id.actionLayout);
            actionlayout.Click -= ActionClick;
            actionlayout.Click += ActionClick;
        }

        private void ActionClick(object sender, EventArgs args)
        {
            OnActionStateChange?.Invoke(this, ActionState.ActionClicked);
        }

        /// <summary>
        /// These are the states passed to OnActionStateChange: ActionRevealPossible during a drag,
        /// ActionRevealed or ActionHidden on release, and ActionClicked when actionLayout is
        /// tapped.
        /// </summary>
        public enum ActionState
        {
            ActionHidden,
            ActionRevealPossible,
            ActionRevealed,
            ActionClicked
        }
    }
}
