/*
 * Runs the quick-order screen: a list of scanned or typed products, a search bar with
 * autocomplete, and a barcode scanner built on a Play Services Vision camera source. Bound
 * view-model values reach the write-only setters below, which animate the autocomplete container,
 * resize it, scroll the list and open or close the scanner. OnViewCreated builds the adapters,
 * detector and camera and applies bindings last. OnResume and OnPause restart and stop the camera
 * only while isScanViewShown is set, and OnDestroyView releases it. Quantities typed into list
 * rows are committed through QuickOrderListAdapter.ProcessUserInput on focus loss, the Done key,
 * keyboard dismissal or scanner close.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Camera2;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Droid.UserControls;
using Jalnotec.Commerce.Droid.Utilities;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross;
using MvvmCross.Plugin.Color;
using MvvmCross.Plugin.Color.Platforms.Android;
using ApplicationCompat = AndroidX.Core.Content.ContextCompat;
using View = Android.Views.View;

namespace Jalnotec.Commerce.Droid.Fragments.QuickOrder
{
    /// <summary>
    /// Shown in the full-screen container of the MainViewModel host; the fragment also serves as
    /// its own global-layout listener and as the barcode listener handed to the detector's
    /// TrackerFactory.
    /// </summary>
    [FullscreenFragmentPresentation(ActivityHostViewModelType = typeof(MainViewModel), FragmentContentId = Resource.Id.fullscreen)]
    [Register("jalnotec.commerce.droid.fragments.QuickOrderFragment")]
    public class QuickOrderFragment : BaseFragment<QuickScannerViewModel>, ViewTreeObserver.IOnGlobalLayoutListener, IBarcodeListener
    {
        #region Constants

        /// <summary>
        /// Sent with the camera permission request and matched in OnRequestPermissionsResult to
        /// start scanning.
        /// </summary>
        private const int CameraPermissionRequestCode = 111;
        /// <summary>
        /// Milliseconds shared by the autocomplete fade and the autocomplete height animation.
        /// </summary>
        private const int AnimationDuration = 250;
        /// <summary>
        /// Row height in dp, turned into pixels both to size the autocomplete container and to work
        /// out how many rows fit above the keyboard.
        /// </summary>
        private const float AutocompleteProductRowHeight = 68f;
        /// <summary>
        /// Space in dp kept free below the autocomplete rows when the row count is worked out.
        /// </summary>
        private const float KeyboardTouchViewMinimumHeight = 44f;

        #endregion

        #region Fields

        /// <summary>
        /// Cap on visible autocomplete rows; starts at 3 and is replaced once by OnGlobalLayout
        /// when the keyboard is first seen open.
        /// </summary>
        private int MaximumNumberAutocompleteRows = 3;
        /// <summary>
        /// Local copy of the torch state, flipped only after SetTorchMode returns without throwing.
        /// </summary>
        private bool isTurnOnFlash;
        private bool isMaximumNumberOfRowsCalculated;
        /// <summary>
        /// Set by ScanBarcode, cleared by HideScanView and OnDestroyView; stops a second scanner
        /// start and tells OnResume whether to restart the camera.
        /// </summary>
        private bool isScanViewShown;
        private CameraSource cameraSource;
        private CameraSourcePreview cameraSourcePreview;
        private LinearLayout autocompleteContainer;
        private QuickSearchBarView searchBarView;
        private View autocompleteShadowView;
        private QuickOrderListAdapter quickOrderListAdapter;
        private AutocompleteProductListViewAdapter autocompleteProductListAdapter;
        private MvxListView quickorderlistView;

        #endregion

        protected override int FragmentId => Resource.Layout.fragment_quickorder;

        protected override bool HasBackButton => true;
        protected override ImageButton OverflowMenuButton => Activity?.FindViewById<ImageButton>(Resource.Id.btn_menu);

        #region Data Bindings

        /// <summary>
        /// Binding target only; the progress overlay is hidden once loading ends with results
        /// present, and nothing in this fragment shows it again.
        /// </summary>
        public bool IsAutocompleteLoading
        {
            set
            {
                if (!value && ViewModel?.AutocompleteResults != null)
                {
                    FrameLayout progresView = View?.FindViewById<FrameLayout>(Resource.Id.autocomplete_progress);
                    if (progresView != null)
                        progresView.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// When loading starts, the keyboard is dismissed through the override below, which also
        /// commits any pending quantity and hides autocomplete.
        /// </summary>
        public bool IsLoading
        {
            set
            {
                if (value)
                    DismissKeyboardAction();
            }
        }

        public bool ShouldShowAutocompleteResults
        {
            set
            {
                AnimateAutocompleteContainer(value);
            }
        }

        /// <summary>
        /// Zero means "use the cap", not "no rows". With the cap at 3: 0 gives 3, 5 gives 3, 2
        /// gives 2.
        /// </summary>
        public int AutocompleteResultsRowsCount
        {
            set
            {
                if (value == 0)
                    value = MaximumNumberAutocompleteRows;
                else
                    value = Math.Min(MaximumNumberAutocompleteRows, value);

                // The value is clamped before this check, but without the container nothing is
                // animated.
                if (autocompleteContainer == null)
                    return;

                int startHeight = autocompleteContainer.Height;
                // Height is rows times row height plus 8dp. If 68dp is 136 px and 8dp is 16 px,
                // three rows give 3 × 136 + 16 = 424 px.
                int toHeight = value * MeasurementConverter.ConvertDpToPixels(Context, AutocompleteProductRowHeight) + MeasurementConverter.ConvertDpToPixels(Context, 8f);
                // Starts from the container's current height, so a change during an earlier resize
                // continues from wherever that one had reached.
                var animator = AnimatorsHelper.ResizeAnimator(autocompleteContainer, startHeight, toHeight);
                animator.SetDuration(AnimationDuration);
                animator.Start();
            }
        }

        public bool ShouldShowScanView
        {
            set
            {
               if(value)
                   ShowScanView();
               else
                   HideScanView();
            }
        }

        public bool ShouldScrollToTop
        {
            set
            {
                if(value)
                    quickorderlistView?.SmoothScrollToPosition(0);
            }
        }

        #endregion

        #region Base Fragment

        /// <summary>
        /// Views and adapters are set up before the binding set is applied, because applying it
        /// pushes current view-model values into the setters, which need those fields.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            cameraSourcePreview = View?.FindViewById<CameraSourcePreview>(Resource.Id.surface_view);
            searchBarView = View?.FindViewById<QuickSearchBarView>(Resource.Id.quickorder_searchbar);
            if (searchBarView != null)
            {
                searchBarView.SetBackgroundColor(Color.White);
                // Every keystroke reaches the search bar's view model, which drives the
                // autocomplete results.
                searchBarView.ShouldNotifyViewModelOnEveryKeyStroke = true;
                searchBarView.SearchEditTextImeOptions = ImeAction.Go;
                // The search bar stays hidden until HideScanView makes it visible.
                searchBarView.Visibility = ViewStates.Gone;
            }

            autocompleteContainer = View?.FindViewById<LinearLayout>(Resource.Id.quickorder_autocomplete_view);
            // Starting Gone means AnimateAutocompleteContainer's visibility comparison begins from
            // the hidden state.
            if (autocompleteContainer != null)
                autocompleteContainer.Visibility = ViewStates.Gone;

            autocompleteProductListAdapter = new AutocompleteProductListViewAdapter(Activity, (IMvxAndroidBindingContext) BindingContext);
            var quickorderSearchBarAutocompleteList = View?.FindViewById<MvxListView>(Resource.Id.quickorder_searchbar_autocomplete);
            if (quickorderSearchBarAutocompleteList != null)
                quickorderSearchBarAutocompleteList.Adapter = autocompleteProductListAdapter;

            quickorderlistView = View?.FindViewById<MvxListView>(Resource.Id.quickorderlistview);
            // The adapter gets this fragment so it can read ViewModel.ScanningMode and reach the
            // window for hiding the keyboard.
            quickOrderListAdapter = new QuickOrderListAdapter(Activity, this, (IMvxAndroidBindingContext) BindingContext);
            // The unit-of-measure handler is subscribed before the adapter builds any row, because
            // rows copy the adapter's delegate as it is when they are bound.
            quickOrderListAdapter.OnItemDeletedEvent += QuickOrderListAdapterOnItemDeletedEventAsync;
            quickOrderListAdapter.SelectUnitOfMeasureHandler += SelectUnitOfMeasureHandler;
            // Unlike the other views, the list view is used without a null check, so the layout
            // must contain it.
            quickorderlistView.Adapter = quickOrderListAdapter;

            // Requested preview size is half the screen width by a third of its height, for
            // example 540 × 640 on a 1080 × 1920 display; the camera source treats it as a
            // request.
            int previewWidth = Context.Resources.DisplayMetrics.WidthPixels / 2;
            int previewHeight = Context.Resources.DisplayMetrics.HeightPixels / 3;
            var barcodeDetector = new BarcodeDetector.Builder(Application.Context).Build();
            // The multiprocessor builds a tracker for each detected barcode from a factory given
            // this fragment.
            barcodeDetector.SetProcessor(new MultiProcessor.Builder(new TrackerFactory(this)).Build());
            // A detector that is not yet operational is only logged; the camera source is still
            // built with it.
            if (!barcodeDetector.IsOperational)
                Logger.LogInfo("Barcode detector dependencies are not yet available.");

            // Built but not started here; ScanBarcode starts it after the scanner is shown.
            cameraSource = new CameraSource.Builder(Application.Context, barcodeDetector)
                .SetRequestedPreviewSize(previewWidth, previewHeight)
                .SetFacing(CameraFacing.Back)
                .SetRequestedFps(15f)
                .SetAutoFocusEnabled(true)
                .Build();

            var bindingSet = this.CreateBindingSet<QuickOrderFragment, QuickScannerViewModel>();
            bindingSet.Bind(this).For(nameof(IsLoading)).To(vm => vm.IsLoading);
            bindingSet.Bind(this).For(nameof(IsAutocompleteLoading)).To(vm => vm.IsAutocompleteLoading);
            bindingSet.Bind(this).For(nameof(ShouldShowAutocompleteResults)).To(vm => vm.ShouldShowAutocompleteResults);
            // The adapter keeps the live search text so it can highlight matches in each row.
            bindingSet.Bind(autocompleteProductListAdapter).For(nameof(AutocompleteProductListViewAdapter.AutocompleteText)).To(vm => vm.SearchBarViewModel.SearchQuery);
            bindingSet.Bind(this).For(nameof(AutocompleteResultsRowsCount)).To(vm => vm.AutocompleteResultsRowsCount);
            bindingSet.Bind(this).For(nameof(ShouldShowScanView)).To(vm => vm.ShouldShowScanView);
            bindingSet.Bind(quickOrderListAdapter).For(o => o.ItemsSource).To(vm => vm.QuickScanList);
            bindingSet.Bind(this).For(nameof(ShouldScrollToTop)).To(vm => vm.ShouldScrollToTop);
            // The search bar is bound to its own child view model rather than the fragment's.
            bindingSet.Bind(searchBarView).For(v => v.DataContext).To(vm => vm.SearchBarViewModel);
            bindingSet.Apply();
        }

        public override void OnResume()
        {
            base.OnResume();
            DismissKeyboard();
            // Layout callbacks are needed for OnGlobalLayout to measure the keyboard and cap the
            // autocomplete rows.
            AddGlobalLayoutListenerToRootView();
            // The camera stopped on pause starts again if the scanner is still shown.
            if (isScanViewShown)
                cameraSource?.Start();
        }

        public override void OnPause()
        {
            // Runs before base.OnPause so the keyboard and layout listener are removed while the
            // view is still attached. The camera is let go while the screen is not in front.
            DismissKeyboard();
            // Paired with the listener added in OnResume so no layout callback arrives while
            // paused.
            RemoveGlobalLayoutListenerFromRootView();
            cameraSource?.Stop();
            base.OnPause();
        }

        public override void OnDestroyView()
        {
            // Only the delete handler is removed; the unit-of-measure subscription stays on the
            // adapter. The camera built for this view is released, and the next view builds its
            // own and shows the scanner anew.
            if (quickOrderListAdapter != null)
                quickOrderListAdapter.OnItemDeletedEvent -= QuickOrderListAdapterOnItemDeletedEventAsync;
            cameraSource?.Release();
            isScanViewShown = false;
            base.OnDestroyView();
        }

        public override void OnStart()
        {
            base.OnStart();
            // Resize mode lets the layout shrink above the keyboard while this screen is started;
            // the window setting is per Activity, so OnStop sets it to AdjustPan.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public override void OnStop()
        {
            Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
            base.OnStop();
        }

        /// <summary>
        /// The quantity held by the list adapter is committed first, then the keyboard and focus go
        /// and autocomplete fades out.
        /// </summary>
        protected override void DismissKeyboardAction()
        {
            quickOrderListAdapter?.ProcessUserInput();
            base.DismissKeyboardAction();
            ((Activity)Activity)?.CurrentFocus?.ClearFocus();
            AnimateAutocompleteContainer(false);
        }

        /// <summary>
        /// With items in the list the keyboard is put away; with an empty list the search bar takes
        /// focus so the user can type at once.
        /// </summary>
        protected override void OnDataLoaded()
        {
            base.OnDataLoaded();
            if (ViewModel != null && ViewModel.HasQuickOrderContents)
                DismissKeyboardAction();

            if (searchBarView != null && ViewModel != null && !ViewModel.HasQuickOrderContents)
                searchBarView.RequestFocus();
        }

        #endregion

        #region Private Methods

        #region AutocompleteProductListViewAdapter

        /// <summary>
        /// Binds autocomplete rows and highlights, in bold and the primary color, the first
        /// case-insensitive match of the search text in the product title and number.
        /// </summary>
        private class AutocompleteProductListViewAdapter : MvxAdapter
        {
            public string AutocompleteText { get; set; }
            StyleSpan boldStyleSpan = new StyleSpan(TypefaceStyle.Bold);
            ForegroundColorSpan foregroundColorSpan = new ForegroundColorSpan(AppColors.PrimaryColor.ToNativeColor());

            public AutocompleteProductListViewAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var view = base.GetBindableView(convertView, dataContext, parent, templateId);
                if (dataContext is AutocompleteProduct product)
                {
                    var titleTxtView = view.FindViewById<TextView>(Resource.Id.quickorder_searchbar_autocomplete_item_title);
                    SetupText(titleTxtView, product.Title);

                    var numberTxtView = view.FindViewById<TextView>(Resource.Id.quickorder_searchbar_autocomplete_item_number);
                    // Resolved for each bound row; its flag is passed to GetProductNumber to
                    // choose which value shows as the number.
                    var appConfigurationService = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
                    SetupText(numberTxtView, product.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber));
                }

                return view;
            }

            /// <summary>
            /// Null or empty text leaves the text view unchanged.
            /// </summary>
            private void SetupText(TextView textView, string text)
            {
                if (string.IsNullOrEmpty(text))
                    return;

                // Ordinal, case-insensitive, first match only. For "Blue Widget" and query "wid",
                // index is 5 and length 3, so characters 5 to 8 ("Wid") are styled.
                int index = AutocompleteText == null ? -1 : text.IndexOf(AutocompleteText, StringComparison.OrdinalIgnoreCase);
                // Length is -1 only when the query is null, and then index is also -1, so no span
                // is set.
                int lenght = AutocompleteText?.Length ?? -1;
                SpannableString spannableString = new SpannableString(text);

                if (index != -1)
                {
                    // Both spans use exclusive bounds, covering exactly the matched characters.
                    spannableString.SetSpan(foregroundColorSpan, index, index + lenght, SpanTypes.ExclusiveExclusive);
                    spannableString.SetSpan(boldStyleSpan, index, index + lenght, SpanTypes.ExclusiveExclusive);
                }

                if (textView != null)
                    textView.SetText(spannableString, TextView.BufferType.Spannable);
            }
        }

        #endregion

        #region QuickOrderListAdapter

        /// <summary>
        /// Builds quick-order rows for the current scanning mode, forwards swipe-to-delete and
        /// unit-of-measure choices to the fragment, and tracks the focused quantity field so its
        /// text can be committed.
        /// </summary>
        private class QuickOrderListAdapter : MvxAdapter, View.IOnFocusChangeListener, TextView.IOnEditorActionListener
        {
            #region Delegates

            public event EventHandler<QuickScannerItemViewModel> OnItemClickEvent;

            /// <summary>
            /// A delegate property rather than an event, so it can be invoked or replaced from
            /// outside; the fragment adds its handler with += and removes it with -=.
            /// </summary>
            public EventHandler<QuickScannerItemViewModel> OnItemDeletedEvent { get; set; }

            public event EventHandler<Tuple<QuickScannerItemViewModel, ProductUnitOfMeasure>> SelectUnitOfMeasureHandler;
            #endregion

            private readonly QuickOrderFragment hostingFragment;
            /// <summary>
            /// The quantity field that has focus now; ProcessUserInput commits its text.
            /// </summary>
            private EditText currentEditText;


            #region Constructors

            public QuickOrderListAdapter(Context context, QuickOrderFragment hostingFragment,
                IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.hostingFragment = hostingFragment;
            }

            #endregion

            #region Adapter Methods

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                ((Activity)Context)?.CurrentFocus?.ClearFocus();
                MvxFrameControl result = null;
                if (dataContext is QuickScannerItemViewModel item)
                {
                    // Count mode uses the manual-input row layout; every other mode uses the
                    // product row layout.
                    int layout = hostingFragment.ViewModel.ScanningMode == ScanningMode.Count ? Resource.Layout.listitem_quickorder_manulainput_productview : Resource.Layout.listitem_quickorder_productview;
                    result = (MvxFrameControl) base.GetBindableView(convertView, item, parent, layout);
                    result.DataContext = item;

                    if (result is SwipeToListItemView productView)
                    {
                        // A recycled row may still be swiped open, so it is reset, and each
                        // handler is removed before it is added so a reused row never holds two
                        // subscriptions.
                        productView.ResetView();
                        productView.OnSwipeActionCompleted -= SwipeActionCompleted;
                        productView.OnSwipeActionCompleted += SwipeActionCompleted;
                        // Inside the adapter the event name is its delegate field, so the row gets
                        // the handlers subscribed at this moment, not a link to the event. Only
                        // SwipeToListItemView rows receive it.
                        productView.SelectUnitOfMeasureHandler -= SelectUnitOfMeasureHandler;
                        productView.SelectUnitOfMeasureHandler += SelectUnitOfMeasureHandler;
                    }
                    else if (result is SwipeItemView productView2)
                    {
                        productView2.ResetView();
                        productView2.OnSwipeActionCompleted -= SwipeActionCompleted;
                        productView2.OnSwipeActionCompleted += SwipeActionCompleted;
                    }
                    
                    var quantityEditText = result.FindViewById<EditText>(Resource.Id.quickscanner_product_quantity_text);
                    if (quantityEditText != null)
                    {
                        // The tag is replaced on every bind, so a recycled field commits to the
                        // item it now shows.
                        quantityEditText.Tag = new QuantityTextTag(item);
                        // Listeners are attached only once for each field; a recycled field
                        // already has them.
                        if (quantityEditText.OnFocusChangeListener == null)
                        {
                            quantityEditText.OnFocusChangeListener = this;
                            quantityEditText.SetOnEditorActionListener(this);
                        }
                    }

                    //setup action button
                    
                    // Only a newly made row is bound; a recycled row's binding follows its new
                    // item, and binding it again would run the action once more per tap.
                    if (hostingFragment.ViewModel.ScanningMode == ScanningMode.Count && result != convertView)
                    {
                        var actionButton = result.FindViewById<SvgImageButton>(Resource.Id.quickscanner_manualinput_action);
                        // The binding set is made on the row, so the button's command follows
                        // whatever item the row's DataContext later holds.
                        var bindingSet = result.CreateBindingSet<MvxFrameControl, QuickScannerItemViewModel>();
                        bindingSet.Bind(actionButton).For("Click").To(vm => vm.ProductItemAction).CommandParameter(actionButton);
                        bindingSet.Apply();
                    }
                    
                    return result;
                }

                // Anything other than an item view model is shown with the error row layout.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.listitem_quickorder_errorview);
            }

            /// <summary>
            /// The item is read from the row's DataContext when the swipe completes, so a recycled
            /// row reports the item it shows now, not the one it was built for.
            /// </summary>
            private void SwipeActionCompleted(object sender, EventArgs args)
            {
                if (sender is SwipeToListItemView productView)
                {
                    if (productView.DataContext is QuickScannerItemViewModel item)
                        OnItemDeletedEvent?.Invoke(this, item);
                }
                
                if (sender is SwipeItemView productView2)
                {
                    if (productView2.DataContext is QuickScannerItemViewModel item)
                        OnItemDeletedEvent?.Invoke(this, item);
                }
            }

            private void ClickActionCompleted(object sender, EventArgs args)
            {
                if (sender is SwipeToListItemView productView)
                {
                    if (productView.DataContext is QuickScannerItemViewModel item)
                        OnItemClickEvent?.Invoke(this, item);
                }
                
                if (sender is SwipeItemView productView2)
                {
                    if (productView2.DataContext is QuickScannerItemViewModel item)
                        OnItemClickEvent?.Invoke(this, item);
                }
            }

            #endregion

            #region QuantityTextTag

            /// <summary>
            /// View.Tag holds only Java objects, so the managed item view model is wrapped in a
            /// Java.Lang.Object subclass.
            /// </summary>
            private class QuantityTextTag : Java.Lang.Object
            {
                public QuickScannerItemViewModel quickOrderProductViewModel;

                public QuantityTextTag(QuickScannerItemViewModel quickOrderProductViewModel)
                {
                    this.quickOrderProductViewModel = quickOrderProductViewModel;
                }
            }

            #endregion

            #region Private Methods

            private void HideKeyboard()
            {
                InputMethodManager readerservice = (InputMethodManager) hostingFragment.Activity?.GetSystemService(Context.InputMethodService);
                // Uses the fragment's view window token; the view must still exist.
                readerservice?.HideSoftInputFromWindow(hostingFragment.View.WindowToken, 0);
            }

            /// <summary>
            /// Passes the raw field text to ChangeQuantity, which does the parsing; currentEditText
            /// is left as it is, so callers clear it when needed.
            /// </summary>
            public void ProcessUserInput()
            {
                if (currentEditText != null)
                {
                    if (currentEditText.Tag is QuantityTextTag quantityTextTag)
                    {
                        quantityTextTag.quickOrderProductViewModel?.ChangeQuantity(currentEditText.Text);
                    }
                }
            }

            /// <summary>
            /// Only Done on the tracked field is consumed; other actions return false so the
            /// default editor handling still runs.
            /// </summary>
            public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
            {
                if (actionId == ImeAction.Done && v == currentEditText)
                {
                    ProcessUserInput();
                    HideKeyboard();
                    return true;
                }

                return false;
            }

            #endregion

            #region IOnFocusChangeListener

            /// <summary>
            /// Moving between two quantity fields first commits and forgets the old one on focus
            /// loss, then records the new one on focus gain.
            /// </summary>
            void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
            {
                var isManualInputQtyChanged = v.Id == Resource.Id.quickscanner_product_quantity_text;
                if (hasFocus)
                {
                    if (isManualInputQtyChanged)
                    {
                        currentEditText = v as EditText;
                    }
                    else
                    {
                        ProcessUserInput();
                        currentEditText = null;
                    }
                }
                else
                {
                    // Loss of focus on any view other than the tracked field is ignored.
                    if (currentEditText != null && currentEditText == v)
                    {
                        ProcessUserInput();
                        currentEditText = null;
                    }
                }
            }

            #endregion
            
        }

        #endregion

        /// <summary>
        /// Returns early when the container already has the target visibility, so repeated show or
        /// hide calls do nothing.
        /// </summary>
        private void AnimateAutocompleteContainer(bool show, bool animated = true)
        {
            var newVisibility = show ? ViewStates.Visible : ViewStates.Gone;
            if (autocompleteContainer == null || newVisibility == autocompleteContainer.Visibility)
                return;

            if (animated)
            {
                // A gone view is not drawn and would not run the fade, so a fade-in makes the
                // container visible before it starts.
                if (show)
                {
                    autocompleteContainer.Visibility = ViewStates.Visible;
                }
                // Alpha runs 0 to 1 for showing and 1 to 0 for hiding.
                var animation = AnimatorsHelper.AlphaAnimation(show ? 0 : 1, show ? 1 : 0, AnimationDuration);
                // A fade to hidden stays visible until it completes.
                animation.AnimationEnd += (s, ea) => { autocompleteContainer.Visibility = newVisibility; };
                autocompleteContainer.StartAnimation(animation);
            }
            else
            {
                // Used when the scanner opens, so the list disappears at once instead of fading.
                autocompleteContainer.Visibility = newVisibility;
            }
        }

        #region ViewTreeObserver

        /// <summary>
        /// Runs on every layout pass but measures only until the first time the keyboard is
        /// detected; the cap then stays fixed for this fragment instance.
        /// </summary>
        public override void OnGlobalLayout()
        {
            base.OnGlobalLayout();

            if (!isMaximumNumberOfRowsCalculated)
            {
                // The first child of the window's decor view is used as the measured content root.
                ViewGroup view = (ViewGroup) ((ViewGroup) Activity.Window?.DecorView)?.GetChildAt(0);
                if (view != null && view.RootView != null)
                {
                    Rect rect = new Rect();
                    view.GetWindowVisibleDisplayFrame(rect);

                    // More than 15% of the root height hidden below the visible frame counts as an
                    // open keyboard. With a root of 1920 px and a frame bottom of 1100, the
                    // difference of 820 exceeds 288.
                    var heightDiff = view.RootView.Height - rect.Bottom;
                    if (heightDiff > view.RootView.Height * 0.15 && searchBarView != null)
                    {
                        // Need to calculate how many rows can we show with such screen height
                        var viewHeight = rect.Bottom - searchBarView.Bottom - MeasurementConverter.ConvertDpToPixels(Context, KeyboardTouchViewMinimumHeight);
                        var currentNumberOfRows = MaximumNumberAutocompleteRows;
                        // Keeps the largest i with i × rowHeight below the free height. With 712
                        // px free and 136 px rows, i reaches 5 (680 < 712) and stops at 6 (816),
                        // so the cap becomes 5. With no free height the loop never runs and the
                        // old cap stays.
                        for (int i = 0, rowHeight = MeasurementConverter.ConvertDpToPixels(Context, AutocompleteProductRowHeight); i * rowHeight < viewHeight; i++)
                        {
                            currentNumberOfRows = i;
                        }

                        MaximumNumberAutocompleteRows = currentNumberOfRows;
                        isMaximumNumberOfRowsCalculated = true;
                    }
                }
            }
        }

        #endregion

        #region Alerts

        /// <summary>
        /// Runs the delete command, then redraws the visible rows so swiped rows do not keep stale
        /// content.
        /// </summary>
        private void QuickOrderListAdapterOnItemDeletedEventAsync(object sender, QuickScannerItemViewModel e)
        {
            ViewModel?.DeleteProductCommand?.Execute(e);
            var listView = View?.FindViewById<MvxListView>(Resource.Id.quickorderlistview);
            listView?.InvalidateViews();
        }

        /// <summary>
        /// Forwards the item and the chosen unit from the row's tuple.
        /// </summary>
        private void SelectUnitOfMeasureHandler(object sender, Tuple<QuickScannerItemViewModel, ProductUnitOfMeasure> args)
        {
            ViewModel?.SelectUnitOfMeasure(args.Item1, args.Item2);
        }

        #endregion

        #region Scanning

        private void ShowScanView()
        {
            TryScanBarcode();
        }

        /// <summary>
        /// Checks and requests permission for Android 6.0 and up
        /// </summary>
        private void TryScanBarcode()
        {
            // Check API Android 6.0 and up
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                ScanBarcode();
            else
                GetCameraPermissionAsync();
        }

        /// <summary>
        /// The request goes through the fragment, so the answer comes to this fragment's
        /// OnRequestPermissionsResult.
        /// </summary>
        private void GetCameraPermissionAsync()
        {
            // Get permissions for CAMERA
            if (Activity.CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted)
                ScanBarcode();
            else
                RequestPermissions(new String[] {Android.Manifest.Permission.Camera}, CameraPermissionRequestCode);
        }

        /// <summary>
        /// Only the first result is read; a denied or cancelled request leaves the scanner
        /// unopened.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Request camera permission
            if (requestCode == CameraPermissionRequestCode && grantResults != null && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                ScanBarcode();
        }

        /// <summary>
        /// The flag is set before the delayed start, so another call during the 150 ms wait returns
        /// at once.
        /// </summary>
        private void ScanBarcode()
        {
            if (isScanViewShown || View == null)
                return;

            isScanViewShown = true;

            if (cameraSource != null)
            {
                FrameLayout mainView = (FrameLayout) View.FindViewById(Resource.Id.quickorder_fragment_layout);
                MvxFrameControl quickScanerMvxFrameControl = View.FindViewById<MvxFrameControl>(Resource.Id.quickScanner_view_holder);
                QuickScannerView quickScannerView = quickScanerMvxFrameControl?.FindViewById<QuickScannerView>(Resource.Id.quick_scanner);
                if (quickScannerView != null)
                {
                    // The flash and search-entry handlers are added here and removed in
                    // HideScanView, keeping one subscription per open scanner.
                    quickScannerView.OnFlashButtonClicked += OnScannerFlashButtonClickHandler;
                    quickScannerView.OnEnterSearchEditText += OnEnterSearchEditTextHandler;
                }

                // Shifts the main layout up by half the space not taken by the scanner holder.
                // With an 1800 px layout and a 600 px holder, it moves up 600 px.
                float qwer = (mainView.Height - quickScanerMvxFrameControl.Height) * 0.5f;
                mainView.TranslationY = -qwer;
            }

            Activity?.RunOnUiThread(() =>
            {
                // After 150 ms the scan view animates in and the preview and camera start; if an
                // EditText has focus, the keyboard and autocomplete are hidden without animation.
                new Handler().PostDelayed(() =>
                {
                    AnimateScanView(true);
                    cameraSourcePreview.Start(cameraSource);
                    cameraSource.Start();
                    if (((Activity) Activity)?.CurrentFocus is EditText)
                    {
                        DismissKeyboard();
                        ((Activity) Activity)?.CurrentFocus?.ClearFocus();
                        AnimateAutocompleteContainer(false, false);
                    }
                }, 150);
            });
        }

        /// <summary>
        /// Returns unless the scanner is open and the views and camera exist; a pending quantity is
        /// committed before the search bar appears and takes focus.
        /// </summary>
        private void HideScanView()
        {
            if (!isScanViewShown || cameraSourcePreview == null || View == null || cameraSource == null)
                return;

            quickOrderListAdapter?.ProcessUserInput();

            searchBarView.Visibility = ViewStates.Visible;
            searchBarView.RequestFocus();

            isScanViewShown = false;
            cameraSource?.Stop();
            AnimateScanView(false);

            MvxFrameControl quickScanerMvxFrameControl = View.FindViewById<MvxFrameControl>(Resource.Id.quickScanner_view_holder);
            QuickScannerView quickScannerView = quickScanerMvxFrameControl?.FindViewById<QuickScannerView>(Resource.Id.quick_scanner);
            if (quickScannerView != null)
            {
                quickScannerView.OnFlashButtonClicked -= OnScannerFlashButtonClickHandler;
                quickScannerView.OnEnterSearchEditText -= OnEnterSearchEditTextHandler;
            }
        }

        /// <summary>
        /// Showing slides the button bar up by its own height (a 120 px bar goes to -120); hiding
        /// returns it to 0. The autocomplete holder's top margin moves from its current value to
        /// the scanner height when showing, or to the button-bar height when hiding.
        /// </summary>
        private void AnimateScanView(bool show)
        {
            var duration = 300;
            var buttonsView = View.FindViewById(Resource.Id.quickscanner_buttons_container);
            var buttonsPositionAnimation = Android.Animation.ObjectAnimator.OfFloat(buttonsView, "translationY",
                ((show ? -1 : 0) * buttonsView.Height));
            buttonsPositionAnimation.SetDuration(duration);
            buttonsPositionAnimation.Start();

            var autocompleteViewHolder = View.FindViewById(Resource.Id.autocomplete_viewholder);
            var scannerView = View.FindViewById(Resource.Id.quickScanner_view_holder);
            ViewGroup.MarginLayoutParams marginLayoutParams = (ViewGroup.MarginLayoutParams) autocompleteViewHolder.LayoutParameters;
            var height = show ? scannerView.Height : buttonsView.Height;
            var topMarginAnimation = AnimatorsHelper.TopMarginAnimator(autocompleteViewHolder, marginLayoutParams.TopMargin, height);
            topMarginAnimation.SetDuration(duration);
            topMarginAnimation.Start();
        }

        /// <summary>
        /// Needs API 23 for SetTorchMode and uses the first camera ID listed; any exception is
        /// swallowed and the stored state stays unchanged.
        /// </summary>
        private void OnScannerFlashButtonClickHandler(object sender, EventArgs e)
        {
            if (cameraSource != null && Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var manager = (CameraManager) ((Activity) Activity)?.GetSystemService(Context.CameraService);
                try
                {
                    var id = manager.GetCameraIdList()[0];
                    manager.SetTorchMode(id, !isTurnOnFlash);
                    isTurnOnFlash = !isTurnOnFlash;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Typing in the scanner's search field cancels scanning through the view model, which can
        /// then close the scan view through ShouldShowScanView.
        /// </summary>
        private void OnEnterSearchEditTextHandler(object sender, EventArgs e)
        {
            ViewModel?.CancelScanCommand?.Execute();
        }

        public void OnNewBarcode(int idValue, Barcode barcode)
        {
            // The raw barcode text goes to the view model; a null barcode passes null.
            ViewModel?.ProcessScannedValue(barcode?.RawValue);
        }

        /// <summary>
        /// Updates to a barcode that is already being tracked are ignored; only new barcodes are
        /// processed.
        /// </summary>
        public void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }
        #endregion
        #endregion
    }
}
