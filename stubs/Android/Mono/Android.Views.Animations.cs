// Stands in for Mono.Android: Android.Views.Animations (view animations; nothing moves on the stand-in).
using System;
using Android.Animation;

// Events here are raised by the Android host, which the stand-in does not run; they stay inert.
#pragma warning disable CS0067

namespace Android.Views.Animations
{
    public interface IInterpolator : ITimeInterpolator
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public long Duration { get; set; }

        public bool FillAfter { get; set; }

        public class AnimationEndEventArgs : EventArgs
        {
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
    }
}
