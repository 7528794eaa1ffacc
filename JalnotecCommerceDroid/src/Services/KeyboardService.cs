namespace Jalnotec.Commerce.Droid.Services
{
    using System;
    using Android.Content;
    using Android.Graphics;
    using Android.Views;
    using Android.Views.InputMethods;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Platforms.Android;

    /// <summary>
    /// Watches the current screen's layout to tell when the soft keyboard opens or closes, and
    /// hides it on request. Setup registers it per resolve, so each caller watches on its own.
    /// </summary>
    public class KeyboardService : Java.Lang.Object, IKeyboardService, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// A visible frame that is shorter than the root by more than this share is taken as an
        /// open keyboard; smaller insets such as the navigation bar stay below it.
        /// </summary>
        private const double KeyboardHeightRatio = 0.15;

        private View observedView;
        private bool isKeyboardShown;

        public event EventHandler OnKeyboardShow;

        public event EventHandler OnKeyboardHide;

        /// <summary>
        /// Watches the screen that is on top now; a later screen is not followed.
        /// </summary>
        public void AttachEvents()
        {
            this.DetachEvents();

            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var decorView = activity?.Window?.DecorView;
            if (decorView == null)
            {
                return;
            }

            this.isKeyboardShown = false;
            this.observedView = decorView;
            this.observedView.ViewTreeObserver?.AddOnGlobalLayoutListener(this);
        }

        public void DetachEvents()
        {
            this.observedView?.ViewTreeObserver?.RemoveOnGlobalLayoutListener(this);
            this.observedView = null;
        }

        public void DismissKeyboard()
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null && activity.CurrentFocus != null)
            {
                inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
            }
        }

        /// <summary>
        /// Raises the show or hide event only when the keyboard state flips, not on every layout
        /// pass.
        /// </summary>
        public void OnGlobalLayout()
        {
            var rootView = this.observedView?.RootView;
            if (rootView == null)
            {
                return;
            }

            var visibleFrame = new Rect();
            this.observedView.GetWindowVisibleDisplayFrame(visibleFrame);
            var heightDiff = rootView.Height - visibleFrame.Bottom;
            var isShown = heightDiff > rootView.Height * KeyboardHeightRatio;

            if (isShown == this.isKeyboardShown)
            {
                return;
            }

            this.isKeyboardShown = isShown;
            if (isShown)
            {
                this.OnKeyboardShow?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                this.OnKeyboardHide?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
