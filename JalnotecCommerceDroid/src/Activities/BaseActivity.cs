namespace Jalnotec.Commerce.Droid.Activities
{
    using System;
    using Android.Content;
    using Android.Graphics;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Views;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Base screen for a view model of type TViewModel. It hides the soft keyboard on request and,
    /// while its layout listener is attached, lays a transparent view over the content when the
    /// keyboard opens, so a tap outside the field closes the keyboard.
    /// </summary>
    public abstract class BaseActivity<TViewModel> : MvxActivity<TViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
        where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// A visible frame shorter than the root by more than this share counts as an open
        /// keyboard; smaller insets such as the navigation bar stay below it.
        /// </summary>
        private const double KeyboardHeightRatio = 0.15;

        private FrameLayout keyboardTouchView;
        private bool isKeyboardShown;

        /// <summary>
        /// Lets a screen start a binding set without naming itself as the receiver.
        /// </summary>
        protected MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>()
            where TOwner : class, IMvxBindingContextOwner
        {
            return MvxBindingContextOwnerExtensions.CreateBindingSet<TOwner, TSource>((TOwner)(object)this);
        }

        /// <summary>
        /// Fits both click and touch events, so a screen can hang it on either.
        /// </summary>
        protected void DismissKeyboardHandler(object sender, EventArgs e)
        {
            this.DismissKeyboard();
        }

        protected void DismissKeyboard()
        {
            var inputMethodManager = this.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null && this.CurrentFocus != null)
            {
                inputMethodManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, 0);
            }
        }

        protected void AddGlobalLayoutListenerToRootView()
        {
            // The state is reset so that the first layout pass compares against "hidden".
            this.isKeyboardShown = false;
            this.Window?.DecorView?.ViewTreeObserver?.AddOnGlobalLayoutListener(this);
        }

        protected void RemoveGlobalLayoutListenerFromRootView()
        {
            this.Window?.DecorView?.ViewTreeObserver?.RemoveOnGlobalLayoutListener(this);
            this.RemoveKeyboardTouchView();
        }

        /// <summary>
        /// Adds or removes the touch view only when the keyboard state flips, not on every layout
        /// pass.
        /// </summary>
        public virtual void OnGlobalLayout()
        {
            var decorView = this.Window?.DecorView;
            var rootView = decorView?.RootView;
            if (rootView == null)
            {
                return;
            }

            var visibleFrame = new Rect();
            decorView.GetWindowVisibleDisplayFrame(visibleFrame);
            var heightDiff = rootView.Height - visibleFrame.Bottom;
            var isShown = heightDiff > rootView.Height * KeyboardHeightRatio;

            if (isShown != this.isKeyboardShown)
            {
                if (isShown)
                {
                    this.AddKeyboardTouchView(this.FindViewById<ViewGroup>(Resource.Id.ContentContainer));
                }
                else
                {
                    this.RemoveKeyboardTouchView();
                }
            }

            this.isKeyboardShown = isShown;
        }

        /// <summary>
        /// Does nothing for a layout without a content container.
        /// </summary>
        private void AddKeyboardTouchView(ViewGroup rootLayout)
        {
            if (rootLayout == null)
            {
                return;
            }

            this.RemoveKeyboardTouchView();
            this.keyboardTouchView = new FrameLayout(this);
            this.keyboardTouchView.SetBackgroundColor(Color.ParseColor("#00000000"));
            this.keyboardTouchView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rootLayout.AddView(this.keyboardTouchView);
            this.keyboardTouchView.Click += this.DismissKeyboardHandler;
        }

        private void RemoveKeyboardTouchView()
        {
            if (this.keyboardTouchView == null)
            {
                return;
            }

            this.keyboardTouchView.Click -= this.DismissKeyboardHandler;
            if (this.keyboardTouchView.Parent is ViewGroup parent)
            {
                parent.RemoveView(this.keyboardTouchView);
            }

            this.keyboardTouchView = null;
        }
    }
}
