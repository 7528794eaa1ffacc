/*
 * Shows a horizontally paged image carousel with a loading overlay, dot tabs and an optional timer
 * that advances one page at a time. Assigning Slides binds the padded list to the grid, fades it
 * in and rebuilds the timer. Timer ticks arrive on a pool thread and are passed to the UI thread
 * to scroll. A touch pauses the timer and can resume it after a delay. Dot tabs and thumbnail
 * selection mirror each other through events hooked on attach and unhooked on detach.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Widget;
using System.Timers;
using AlphaAnimation = Android.Views.Animations.AlphaAnimation;
using Timer = System.Timers.Timer;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class CarouselView : InfiniteSideScrollView
    {
        private Timer headerImagesAnimatorTimer;
        private View loadingView;
        private DotsTabLayout tabLayout;
        private List<CarouselSlideWidget> slides;
        private float slideTimerDelay;
        private float slideTimerRestartDelay;
        private bool isLoading;

        private MvxCommand<CarouselSlideWidget> selectSlideCommand;
        /// <summary>
        /// SlideTimerDelay must be set before this property, because the timer is only created here
        /// and only when that delay is above zero.
        /// </summary>
        public List<CarouselSlideWidget> Slides
        {
            get { return slides; }
            set
            {
                if (value == null)
                {
                    return;
                }

                // The list is padded with a copy of the last slide in front and the first at the
                // end, so [A,B,C] becomes [C,A,B,C,A] and ItemsCount is 5. A single slide is left
                // unpadded.
                if (value.Count > 1)
                {
                    var tempList = new List<CarouselSlideWidget>();
                    tempList.Add(value[value.Count - 1]);
                    tempList.AddRange(value);
                    tempList.Add(value[0]);
                    slides = tempList;
                }
                else
                {
                    slides = value;
                }

                ItemsCount = slides.Count;
                MvxGridView gridView = (MvxGridView) FindViewById(Resource.Id.header_image);

                if (gridView != null)
                {
                    // The grid is hidden before its items change, and its alpha is restored to 1
                    // right away so the 0→1 animation can show it.
                    gridView.Alpha = 0;
                    gridView.ItemsSource = slides;
                    var fadeIn = new AlphaAnimation(0.0f, 1.0f) {Duration = 250, FillAfter = true};
                    gridView.Alpha = 1;
                    gridView.StartAnimation(fadeIn);
                    // Disposing first makes CreateSlidingTimerIfNeeded build a new timer from the
                    // current delay and list.
                    DisposeSlidingTimerIfNeeded();
                    CreateSlidingTimerIfNeeded();
                }

                if (tabLayout != null)
                {
                    // The dots count the unpadded list: 3 for the example above, and they are
                    // hidden when there is only one slide.
                    tabLayout.TabsCount = value.Count;
                    tabLayout.Visibility = value.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
                }

                // Removing before adding keeps this view registered exactly once, however often
                // Slides is set.
                ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                ViewTreeObserver.AddOnGlobalLayoutListener(this);
            }
        }

        public float SlideTimerDelay
        {
            get { return slideTimerDelay; }
            set { slideTimerDelay = value; }
        }

        public float SlideTimerRestartDelay
        {
            get { return slideTimerRestartDelay; }
            set { slideTimerRestartDelay = value; }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                if (loadingView != null)
                {
                    if (value)
                    {
                        // Cancels any fade-out still running, so the overlay is fully visible
                        // again at once.
                        loadingView.ClearAnimation();
                        loadingView.Alpha = 1;
                        loadingView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        var fadeOut = new AlphaAnimation(1f, 0f);
                        fadeOut.Duration = 250;
                        fadeOut.FillAfter = true;
                        fadeOut.AnimationEnd += (sender, e) =>
                        {
                            // If loading was switched back on during the 250 ms fade, the overlay
                            // stays visible.
                            if (!isLoading)
                            {
                                loadingView.Visibility = ViewStates.Gone;
                            }
                        };
                        loadingView.StartAnimation(fadeOut);
                    }
                }
            }
        }

        public MvxCommand<CarouselSlideWidget> SelectSlideCommand
        {
            get { return selectSlideCommand; }
            set
            {
                selectSlideCommand = value;
                MvxGridView gridView = (MvxGridView)FindViewById(Resource.Id.header_image);

                if (gridView != null)
                {
                    gridView.ItemClick = value;
                }
            }
        }

        protected CarouselView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public CarouselView(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter)
            : base(context, attrs, adapter)
        {
        }

        public CarouselView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Both views are cached once. tabLayout is used without a null check on attach and detach,
        /// so the layout needs carousel_tabs.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            loadingView = FindViewById<View>(Resource.Id.loading_layout);
            tabLayout = (DotsTabLayout)FindViewById(Resource.Id.carousel_tabs);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // These subscriptions are paired with the removals on detach, so re-attaching does not
            // add duplicate handlers.
            ThumbnailSelected += HandleThumbnailSelected;
            tabLayout.DotTabSelected += TabLayoutDotTabSelected;
        }

        protected override void OnDetachedFromWindow()
        {
            DisposeSlidingTimerIfNeeded();
            ThumbnailSelected -= HandleThumbnailSelected;
            tabLayout.DotTabSelected -= TabLayoutDotTabSelected;
            base.OnDetachedFromWindow();
        }

        private void HandleThumbnailSelected(object sender, int position)
        {
            tabLayout.SelectTab(position);
        }

        private void TabLayoutDotTabSelected(object sender, int position)
        {
            SelectThumbnail(position);
        }

        /// <summary>
        /// With a restart delay of 0, the timer stays paused until Slides is assigned again.
        /// Otherwise each touch schedules a resume. The field is read when the delay ends, so a
        /// timer disposed in the meantime is skipped.
        /// </summary>
        protected override void OnTouch()
        {
            base.OnTouch();
            if (headerImagesAnimatorTimer != null)
            {
                headerImagesAnimatorTimer.Enabled = false;
            }

            if (slideTimerRestartDelay > 0)
            {
                Task.Delay(TimeSpan.FromSeconds(slideTimerRestartDelay)).ContinueWith(arg =>
                {
                    if (headerImagesAnimatorTimer != null)
                    {
                        headerImagesAnimatorTimer.Enabled = true;
                    }
                });
            }
        }

        private void CreateSlidingTimerIfNeeded()
        {
            // Creates a timer only for more than one slide and a positive delay, and never a
            // second one while one exists.
            if (slides != null && slides.Count > 1 && headerImagesAnimatorTimer == null && slideTimerDelay > 0)
            {
                // The delay is in seconds: 4 gives an Interval of 4000 ms.
                headerImagesAnimatorTimer = new Timer
                {
                    Interval = TimeSpan.FromSeconds(slideTimerDelay).TotalMilliseconds,
                    Enabled = true
                };
                headerImagesAnimatorTimer.Elapsed += HeaderImagesAnimatorTimerElapsed;
            }
        }

        /// <summary>
        /// Elapsed runs off the UI thread, so the scroll is posted back through the Activity. This
        /// needs the view's Context to be an Activity.
        /// </summary>
        private void HeaderImagesAnimatorTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ((Android.App.Activity) Context)?.RunOnUiThread(MoveToNextPage);
        }

        private void MoveToNextPage()
        {
            var horizontalScrollView = (HorizontalScrollView)this.FindViewById(Resource.Id.header_image_holder_scoll_view);
            var pageWidth = this.Width;
            if (pageWidth > 0)
            {
                // Integer division takes the page currently shown: with ScrollX 2150 and width
                // 1080 this gives page 1, and GoToCorrectPage receives 2. A width of 0 before
                // layout skips the tick.
                var currentPage = horizontalScrollView.ScrollX / pageWidth;
                currentPage++;
                GoToCorrectPage(currentPage);
            }
        }

        private void DisposeSlidingTimerIfNeeded()
        {
            // The timer is stopped before it is disposed, and the field is cleared so
            // CreateSlidingTimerIfNeeded can build a replacement.
            if (headerImagesAnimatorTimer != null)
            {
                headerImagesAnimatorTimer.Enabled = false;
                headerImagesAnimatorTimer.Dispose();
                headerImagesAnimatorTimer.Elapsed -= HeaderImagesAnimatorTimerElapsed;
                headerImagesAnimatorTimer = null;
            }
        }
    }
}
