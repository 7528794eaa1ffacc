/*
 * Base for MVVM fragments: it inflates a bound layout and mirrors view-model flags onto views that
 * live in the activity, namely the offline banner, the adding-to-cart banner and the toolbar
 * overflow button. Setting DataLoaded to true calls the OnDataLoaded hook, which gives subclasses
 * a place to load data lazily. Banner and data bindings are made in OnViewCreated, and the
 * overflow bindings are made again on every OnResume. After AddGlobalLayoutListenerToRootView
 * registers the fragment, each layout pass checks whether an EditText has focus and whether the
 * visible frame has shrunk by more than 15% of the root height. It then adds or removes a
 * transparent overlay whose click dismisses the keyboard.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.Fragment.App;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Utils;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Droid.Fragments.Base
{
    public abstract class BaseFragment<TViewModel> : MvxFragment, ViewTreeObserver.IOnGlobalLayoutListener
        where TViewModel : MvxViewModel
    {
        /// <summary>
        /// Transparent overlay present while the keyboard is judged open; null when none is
        /// attached.
        /// </summary>
        private FrameLayout keyboardTouchView;
        /// <summary>
        /// Keyboard state from the previous OnGlobalLayout pass; only a change from it adds or
        /// removes the overlay.
        /// </summary>
        private bool isKeyboardShown;
        protected readonly IAppConfigurationService AppConfigurationService;
        private bool showOfflineBanner;
        private bool dataLoaded;
        /// <summary>
        /// Filled by binding and run with the overflow button as parameter when that button is
        /// clicked.
        /// </summary>
        private MvxCommand<object> overflowMenuCommand;
        
        /// <summary>
        /// Layout resource that OnCreateView inflates.
        /// </summary>
        protected abstract int FragmentId { get; }
        protected abstract bool HasBackButton { get; }
        /// <summary>
        /// Focused view from the previous layout pass, used to notice focus leaving an EditText.
        /// </summary>
        private View previouslyOnFocusView;
        
        /// <summary>
        /// Looked up in the activity on every access, so it is null when the fragment is detached
        /// or the activity has no such button.
        /// </summary>
        protected virtual ImageButton OverflowMenuButton =>
            Activity?.FindViewById(Resource.Id.toolbarOverflowButton) as ImageButton;

        protected BaseFragment()
        {
            // Keeps the fragment instance across activity re-creation, so fields such as
            // dataLoaded survive configuration changes.
            RetainInstance = true;
            this.AppConfigurationService = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The layout is inflated through the binding context so that its bindings attach to
            // the view model.
            return BindingContext.BindingInflate(FragmentId, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var bindingSet = this.CreateBindingSet<BaseFragment<TViewModel>, ViewModelBase>();
            bindingSet.Bind(this).For(s => s.DataLoaded).To(vm => vm.DataLoaded);
            bindingSet.Bind(this).For(s => s.ShowOfflineBanner).To(vm => vm.ShowOfflineBanner);
            // Bound by name because ShowAddingToCartBanner has no getter and cannot appear in a
            // lambda expression.
            bindingSet.Bind(this).For("ShowAddingToCartBanner").To(vm => vm.ShowAddingToCartBanner);
            bindingSet.Apply();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Rebound on every resume, so returning to this fragment reapplies its overflow
            // visibility and command to the activity's shared button; both properties are
            // write-only and are therefore bound by name.
            var bindingSet = this.CreateBindingSet<BaseFragment<TViewModel>, ViewModelBase>();
            bindingSet.Bind(this).For("HasOverflowMenu").To(vm => vm.HasOverflowMenu);
            bindingSet.Bind(this).For("OverflowMenuCommand").To(vm => vm.OverflowMenuCommand);

            bindingSet.Apply();
        }

        public override void OnStop()
        {
            // Unhooks the overlay's click handler when the fragment stops.
            if (keyboardTouchView != null)
            {
                keyboardTouchView.Click -= KeyboardTouchViewClick;
            }

            base.OnStop();
        }

        public bool ShowOfflineBanner
        {
            get
            {
                return showOfflineBanner;                
            }
            set
            {
                SetOfflineBannerVisibility(value);
                showOfflineBanner = value;                
            }
        }

        /// <summary>
        /// Looks in whichever activity is currently on top; nothing happens when that activity has
        /// no banner.
        /// </summary>
        private void SetOfflineBannerVisibility(bool visible)
        {
            // we need to get the parent view of the banner since it is in the parent view's layout
            var offlineBanner = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity?.FindViewById(Resource.Id.OfflineBanner) as LinearLayout;

            if (offlineBanner != null)
            {
                offlineBanner.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Write-only; the banner visibility is set directly and no value is stored.
        /// </summary>
        public bool ShowAddingToCartBanner 
        {
            set 
            {
                var addingToCartBanner = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity?.FindViewById(Resource.Id.AddingToCartBanner) as LinearLayout;

                if (addingToCartBanner != null)
                {
                    addingToCartBanner.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Use this lazy loading property to load data when a user first navigates to this fragment instead of in OnViewCreated
        /// </summary>
        public bool DataLoaded
        {
            get => dataLoaded;
            // Every assignment of true calls OnDataLoaded, including repeated ones, while false
            // only stores the flag.
            set
            {
                dataLoaded = value;

                if (dataLoaded)
                {
                    OnDataLoaded();
                }
            }
        }

        /// <summary>
        /// Write-only. The handler is removed before it is added, so repeated true values leave
        /// exactly one subscription; a false value only hides the button.
        /// </summary>
        public bool HasOverflowMenu
        {
            set
            {
                if (OverflowMenuButton != null)
                {
                    OverflowMenuButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;

                    if (value)
                    {
                        OverflowMenuButton.Click -= OverflowMenuHandler;
                        OverflowMenuButton.Click += OverflowMenuHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only; a null command makes overflow clicks do nothing.
        /// </summary>
        public MvxCommand<object> OverflowMenuCommand
        {          
            set
            {
                overflowMenuCommand = value;
            }
        }

        /// <summary>
        /// Hides the untyped base property behind a cast, so a view model of another type throws
        /// InvalidCastException on read.
        /// </summary>
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        protected void SetToolbarText(string text)
        {
            // Does nothing when the activity has no TextView with the toolbar text id.
            if (Activity.FindViewById(Resource.Id.toolbarText) is TextView toolbarText)
            {
                toolbarText.Text = text;
            }
        }

        /// <summary>
        /// Hook that runs each time DataLoaded is set to true; empty by default.
        /// </summary>
        protected virtual void OnDataLoaded()
        {
        }

        protected void DismissKeyboard()
        {
            var inputMethodManager = Activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Hides the keyboard only while an input method is accepting text and some view has
            // focus, using that view's window token.
            if (inputMethodManager != null && inputMethodManager.IsAcceptingText)
            {
                if (Activity?.CurrentFocus != null)
                {
                    inputMethodManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
                }
            }
        }

        /// <summary>
        /// Unhooks and detaches the overlay, then clears focus; when no overlay exists, only the
        /// focus is cleared.
        /// </summary>
        protected virtual void RemoveKeyboardTouchViewIfNeeded()
        {
            if (keyboardTouchView != null)
            {
                keyboardTouchView.Click -= KeyboardTouchViewClick;
                if (keyboardTouchView.Parent is ViewGroup parent)
                {
                    parent.RemoveView(keyboardTouchView);
                }
            }

            keyboardTouchView = null;

            // Clear the focus on the active edit text so that OnGlobalLayout can accurately determine when the user presses the 
            // search button in the keyboard.  This prevents opening and closing of keyboard.
            Activity?.CurrentFocus?.ClearFocus();
        }

        protected virtual void AddKeyboardTouchView(ViewGroup rootLayout)
        {
            if (rootLayout == null)
            {
                return;
            }

            // Any earlier overlay is detached and unhooked first, so at most one overlay and one
            // click subscription exist at a time.
            if (keyboardTouchView != null)
            {
                if (keyboardTouchView.Parent is ViewGroup parent)
                {
                    parent.RemoveView(keyboardTouchView);
                }

                keyboardTouchView.Click -= KeyboardTouchViewClick;
            }

            keyboardTouchView = new FrameLayout(Activity);
            // A fully transparent colour lets the overlay catch taps without hiding the content
            // beneath it.
            keyboardTouchView.SetBackgroundColor(Color.ParseColor("#00000000"));
            // Match-parent in both directions; subclasses can override CreateTouchLayout when the
            // container needs other layout parameters.
            keyboardTouchView.LayoutParameters = CreateTouchLayout();
            rootLayout.AddView(keyboardTouchView);
            keyboardTouchView.Click += KeyboardTouchViewClick;
        }

        public virtual LinearLayout.LayoutParams CreateTouchLayout()
        {
            return new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// Routed through DismissKeyboardAction so that subclasses can add behaviour to the
        /// dismissal.
        /// </summary>
        private void KeyboardTouchViewClick(object sender, EventArgs e)
        {
            DismissKeyboardAction();
        }

        /// <summary>
        /// override this, if you want add additional logic on removing keyboard
        /// </summary>
        protected virtual void DismissKeyboardAction()
        {
            DismissKeyboard();
        }

        protected void AddGlobalLayoutListenerToRootView()
        {
            // Reset so that the first layout pass with the keyboard open counts as a change and
            // adds the overlay.
            isKeyboardShown = false;
            var rootView = Activity.Window?.DecorView;
            if (rootView == null)
            {
                return;
            }

            // Registers this fragment as the global layout listener of the decor view;
            // RemoveGlobalLayoutListenerFromRootView undoes the registration.
            rootView.ViewTreeObserver?.AddOnGlobalLayoutListener(this);
        }

        protected void RemoveGlobalLayoutListenerFromRootView()
        {
            var rootView = Activity.Window?.DecorView;
            if (rootView == null)
            {
                return;
            }

            rootView.ViewTreeObserver?.RemoveOnGlobalLayoutListener(this);
        }

        /// <summary>
        /// Called on every layout pass of the decor view while the listener is registered.
        /// </summary>
        public virtual void OnGlobalLayout()
        {
            var focusedView = Activity?.CurrentFocus;
            // With no EditText focused the keyboard is treated as hidden, whatever size the
            // visible frame has.
            if (!(focusedView is EditText))
            {
                // if was on an EditText, then remove the touch layout, since focus is not on an EditText anymore.
                if (previouslyOnFocusView is EditText)
                {
                    RemoveKeyboardTouchViewIfNeeded();
                }

                previouslyOnFocusView = focusedView;
                isKeyboardShown = false;
                return;
            }

            previouslyOnFocusView = focusedView;
            // sometimes will crash when trying to add touch layout to rootLayout,
            // so must get rootView by casting the current view, then that view to view group,
            // then getting the first view child
            var activeView = Activity.Window.DecorView as ViewGroup;
            // The decor view's first child becomes the measured view, and the pass ends if that
            // child is not a ViewGroup.
            if (activeView is ViewGroup viewGroup)
            {
                activeView = viewGroup.GetChildAt(0) as ViewGroup;
            }

            if (activeView == null || activeView.RootView == null)
            {
                return;
            }

            var r = new Rect();
            activeView.GetWindowVisibleDisplayFrame(r);

            // Height hidden below the visible frame: with a root height of 2000 and a frame bottom
            // of 1200 the difference is 800, which is above the 300 threshold, so the keyboard
            // counts as shown.
            int heightDiff = activeView.RootView.Height - r.Bottom;

            bool isKeyboardShow = heightDiff > activeView.RootView.Height * 0.15;

            // Acts only on a change of state, so the overlay is added once per keyboard opening
            // and removed once per closing.
            if (isKeyboardShown != isKeyboardShow)
            {
                if (isKeyboardShow) // add touch view
                {
                    // add the touch view to the actual root view, that way the app can
                    // always handle touch events, even if the app is scrolling.
                    var rootView = View?.FindViewById<ViewGroup>(Resource.Id.ContentContainer);
                    // AddKeyboardTouchView returns without change when the fragment view has no
                    // ContentContainer.
                    AddKeyboardTouchView(rootView);
                }
                else // remove the touch view
                {
                    RemoveKeyboardTouchViewIfNeeded();
                }
            }

            isKeyboardShown = isKeyboardShow;
        }

        private void OverflowMenuHandler(object sender, EventArgs args)
        {
            // The button itself is passed as the command parameter.
            overflowMenuCommand?.Execute(OverflowMenuButton);
        }

        public override void OnDestroyView()
        {
            // Any exception from unhooking the button is ignored, and the finally block makes sure
            // base.OnDestroyView still runs.
            try
            {
                if (OverflowMenuButton != null)
                {
                    OverflowMenuButton.Click -= OverflowMenuHandler;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                base.OnDestroyView();
            }
        }
    }
}
