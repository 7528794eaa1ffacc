// Stands in for Mono.Android: Android.Animation (property animators; they never run on the stand-in).
using System;

// Events here are raised by the Android host, which the stand-in does not run; they stay inert.
#pragma warning disable CS0067

namespace Android.Animation
{
    public interface ITimeInterpolator
    {
    }

    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public abstract class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;

        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);

            void OnAnimationEnd(Animator animation);

            void OnAnimationRepeat(Animator animation);

            void OnAnimationStart(Animator animation);
        }

        /// <summary>
        /// Start and Cancel do nothing here, so no update or end event ever fires, unlike Android's
        /// animators.
        /// </summary>
        public virtual void Start()
        {
        }

        public virtual void Cancel()
        {
        }
    }

    public class ValueAnimator : Animator
    {
        private readonly Java.Lang.Object startValue;

        protected ValueAnimator(Java.Lang.Object startValue)
        {
            this.startValue = startValue;
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        /// <summary>The animated value: the start value, as the animation never advances.</summary>
        public Java.Lang.Object AnimatedValue => this.startValue;

        public ValueAnimatorRepeatMode RepeatMode { get; set; }

        public int RepeatCount { get; set; }

        public static ValueAnimator OfInt(params int[] values)
        {
            return new ValueAnimator(values.Length > 0 ? new Java.Lang.Integer(values[0]) : null);
        }

        public virtual ValueAnimator SetDuration(long duration)
        {
            return this;
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                this.Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }

    public sealed class ObjectAnimator : ValueAnimator
    {
        private ObjectAnimator(Java.Lang.Object startValue)
            : base(startValue)
        {
        }

        /// <summary>
        /// Ignores every argument and gives a null animated value; Android animates the named
        /// property through these floats.
        /// </summary>
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            return new ObjectAnimator(null);
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            return new ObjectAnimator(values.Length > 0 ? new Java.Lang.Integer(values[0]) : null);
        }
    }
}
