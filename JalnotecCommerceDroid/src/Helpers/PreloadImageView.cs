/*
 * Shows a looping three-frame loading indicator by swapping drawables. A ValueAnimator counts
 * integers from 0 to 3 over one second and restarts forever. IsLoading starts or cancels that
 * animator. The update handler that picks the frame is hooked up only while the view is attached
 * to a window, so frames change only while the view is on screen.
 */
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class PreloadImageView : ImageView
    {
        /// <summary>
        /// Created in Initialize, which every constructor calls, so IsLoading can rely on it being
        /// non-null.
        /// </summary>
        private ValueAnimator loadingAnimator;

        private bool isLoading;

        public PreloadImageView(Context context)
            : base(context)
        {
            this.Initialize();
        }

        public PreloadImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Initialize();
        }

        public PreloadImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this.Initialize();
        }

        /// <summary>
        /// Cancel does not reset the drawable, so whichever frame was last shown stays visible
        /// after loading stops.
        /// </summary>
        public bool IsLoading
        {
            get => this.isLoading;
            set
            {
                this.isLoading = value;
                if (this.isLoading)
                {
                    this.loadingAnimator.Start();
                }
                else
                {
                    this.loadingAnimator.Cancel();
                }
            }
        }

        private void Initialize()
        {
            this.SetImageResource(Droid.Resource.Drawable.LoadingVectorAnimating0);

            const int MaximumTickValue = 3;
            // An animated int running 0..3 maps to the frames in the update handler below.
            this.loadingAnimator = ValueAnimator.OfInt(0, MaximumTickValue);
            this.loadingAnimator.RepeatMode = ValueAnimatorRepeatMode.Restart;
            this.loadingAnimator.RepeatCount = Animation.Infinite;
            // One full cycle of four values takes 1000 ms, roughly a quarter second per value.
            this.loadingAnimator.SetDuration(1000);
            this.SetImageResource(Droid.Resource.Drawable.LoadingVectorAnimating0);
        }

        /// <summary>
        /// Runs on every animation tick, so the same resource may be set many times within one
        /// value. Value 0 has no case and keeps the current image. That image is frame 0, set
        /// either by case 3 at the end of the previous cycle or by Initialize.
        /// </summary>
        private void LoadingAnimatorUpdateEventHandler(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            switch ((int)this.loadingAnimator.AnimatedValue)
            {
                case 1: this.SetImageResource(Droid.Resource.Drawable.LoadingVectorAnimating1);
                        break;
                case 2: this.SetImageResource(Droid.Resource.Drawable.LoadingVectorAnimating2);
                        break;
                case 3: this.SetImageResource(Droid.Resource.Drawable.LoadingVectorAnimating0);
                        break;
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Subscribing here and unsubscribing on detach keeps one handler per attachment and
            // drops the animator's link back to this view once it leaves the window.
            this.loadingAnimator.Update += this.LoadingAnimatorUpdateEventHandler;
        }

        protected override void OnDetachedFromWindow()
        {
            this.loadingAnimator.Update -= this.LoadingAnimatorUpdateEventHandler;

            base.OnDetachedFromWindow();
        }
    }
}
