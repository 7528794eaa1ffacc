using Android.Animation;
using Android.Views;
using Android.Views.Animations;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Builds the animations the screens share; the caller sets the duration where it gets an
    /// animator back and starts it.
    /// </summary>
    public static class AnimatorsHelper
    {
        /// <summary>
        /// Animates the view's height in pixels.
        /// </summary>
        public static ValueAnimator ResizeAnimator(View view, int fromHeight, int toHeight)
        {
            var animator = ValueAnimator.OfInt(fromHeight, toHeight);
            animator.Update += (sender, e) =>
            {
                var layoutParams = view.LayoutParameters;
                layoutParams.Height = (int)animator.AnimatedValue;
                view.LayoutParameters = layoutParams;
            };

            return animator;
        }

        /// <summary>
        /// Animates the view's top margin in pixels; the view's layout parameters must carry
        /// margins.
        /// </summary>
        public static ValueAnimator TopMarginAnimator(View view, int fromMargin, int toMargin)
        {
            var animator = ValueAnimator.OfInt(fromMargin, toMargin);
            animator.Update += (sender, e) =>
            {
                var layoutParams = (ViewGroup.MarginLayoutParams)view.LayoutParameters;
                layoutParams.TopMargin = (int)animator.AnimatedValue;
                view.LayoutParameters = layoutParams;
            };

            return animator;
        }

        /// <summary>
        /// A fade from one opacity to another (0 transparent, 1 opaque) over duration
        /// milliseconds.
        /// </summary>
        public static Animation AlphaAnimation(float fromAlpha, float toAlpha, int duration)
        {
            return new Android.Views.Animations.AlphaAnimation(fromAlpha, toAlpha) { Duration = duration };
        }
    }
}
