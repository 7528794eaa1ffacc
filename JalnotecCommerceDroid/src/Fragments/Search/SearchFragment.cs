/*
 * Runs the search screen, tying autocomplete suggestions, a product list and a barcode scanner to
 * SearchViewModel. View model interactions ask the fragment to show or hide the scanner. Showing
 * it checks camera permission on Android M and later, builds a camera source with a barcode
 * detector once, starts the preview, and slides the header bar and keyboard touch view; barcodes
 * reported to OnNewBarcode go back through PerformScanCommand. Autocomplete results fade and
 * resize a container whose height cap is measured once, from the visible display frame while the
 * soft keyboard is open. Lifecycle overrides stop, restart or release the camera, and the
 * isScanViewShown flag keeps show and hide from running twice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;
using Android.Animation;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Hardware.Camera2;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Droid.Presenters;

namespace Jalnotec.Commerce.Droid.Fragments.Search
{
    /// <summary>
    /// Shown inside the content_frame container of the MainViewModel's view.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("jalnotec.commerce.droid.fragments.SearchFragment")]
    public class SearchFragment : BaseFragment<SearchViewModel>, ViewTreeObserver.IOnGlobalLayoutListener, IBarcodeListener
    {
        private MvxListView autocompleteListView;
        private MvxListView productsListView;
        private SearchAutocompleteListViewAdapter searchAutocompleteListViewAdapter;

        protected override int FragmentId => Resource.Layout.fragment_search;

        /// <summary>
        /// Matched in OnRequestPermissionsResult to recognise the answer to this fragment's camera
        /// request.
        /// </summary>
        private readonly int cameraPermissionRequestCode = 111;

        /// <summary>
        /// Milliseconds, used both as the length of every animation here and as the delay before a
        /// follow-up step, so the second step starts once the first animation has had time to
        /// finish.
        /// </summary>
        private readonly int animationDuration = 250;

        /// <summary>
        /// This value and the two below are in dp and are converted to pixels with
        /// MeasurementConverter before use.
        /// </summary>
        private readonly float autocompleteShadowViewHeight = 8f;

        private readonly float autocompleteDefaultHeight = 220f;

        private readonly float keyboardTouchViewMinimumHeight = 44f;

        /// <summary>
        /// Torch state as this fragment last set it; it is flipped only after SetTorchMode succeeds
        /// and is never read back from the camera.
        /// </summary>
        private bool isTurnOnFlash;

        protected override bool HasBackButton => true;

        /// <summary>
        /// Set once OnGlobalLayout has measured the height cap, after which later layout passes
        /// skip the measurement.
        /// </summary>
        private bool isMaximumAutocompleteContainerHeightCalculated;

        /// <summary>
        /// Pixel height the autocomplete container may grow to; it stays 0 until OnGlobalLayout
        /// measures it with the keyboard open.
        /// </summary>
        private int maximumAutocompleteContainerHeight;

        private LinearLayout autocompleteContainer;

        /// <summary>
        /// Becomes true only in the end action of the show animation, and false after the hide
        /// delay or in OnDestroyView.
        /// </summary>
        private bool isScanViewShown;

        private FrameLayout scannerContainer;

        private CameraSourcePreview cameraSourcePreview;
        /// <summary>
        /// Built lazily by CreateScannerSurfaceViewIfNeeded, stopped in OnPause, and released and
        /// set to null in OnDestroyView.
        /// </summary>
        private CameraSource cameraSource;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Looked up before the setup calls because the scanner methods they lead to use the
            // preview view.
            scannerContainer = (FrameLayout) View?.FindViewById(Resource.Id.scannerContainer);
            cameraSourcePreview = View?.FindViewById<CameraSourcePreview>(Resource.Id.preview);

            SetupAutocompletionView();

            SetupScannerOverlayView();

            SetupProductListView();

            // The setup methods build their own binding sets; this one covers only the scanner
            // interactions and the header view.
            var set = this.CreateBindingSet<SearchFragment, SearchViewModel>();
            set.Bind(this)
                .For(v => v.ShowScannerInteraction)
                .To(vm => vm.ShowScannerInteraction);
            set.Bind(this)
                .For(v => v.HideScannerInteraction)
                .To(vm => vm.HideScannerInteraction);
            // The header view gets SearchBarViewModel as its data context, so its own bindings
            // resolve against that child view model.
            set.Bind(View?.FindViewById<SearchHeaderView>(Resource.Id.searchHeaderView)).For(v => v.DataContext).To(vm => vm.SearchBarViewModel);
            set.Apply();
        }

        /// <summary>
        /// Write-only target for a binding; each value from the view model becomes an animated show
        /// or hide of the autocomplete container.
        /// </summary>
        public bool ShouldShowAutocompleteResults
        {
            set => AnimateAutocompleteContainer(value);
        }

        public bool IsAutocompleteLoading
        {
            set
            {
                // The spinner is looked up on every change, and the change is ignored when the
                // view is not in the layout.
                var pb = View?.FindViewById<FrameLayout>(Resource.Id.autocompleteLoadingSpinner);
                if (pb != null)
                {
                    pb.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        public List<FlatListCellViewModel> AutocompleteResults
        {
            set
            {
                if (value != null && value.Count > 0)
                {
                    // The resize is posted animationDuration ms later, so it runs once a show fade
                    // of the same length would be done and measures the adapter's rows as they are
                    // at that moment.
                    new Handler().PostDelayed(new Java.Lang.Runnable(() =>
                    {
                        // Rows plus shadow, capped at the measured maximum. For example, rows of
                        // 300 px plus 8 dp of shadow (24 px at density 3) give 324; with a cap of
                        // 500 the result is 324, while rows of 600 px would be held to 500.
                        var collectionHeight = Math.Min(
                            searchAutocompleteListViewAdapter.CalculateListViewHeightBasedOnChildren() +
                            MeasurementConverter.ConvertDpToPixels(Context, autocompleteShadowViewHeight),
                            maximumAutocompleteContainerHeight);
                        var anim =
                            AnimatorsHelper.ResizeAnimator(autocompleteContainer, autocompleteContainer.Height,
                                collectionHeight);
                        anim.SetDuration(animationDuration);
                        anim.Start();
                    }),animationDuration);
                }
                else
                {
                    // A null or empty result list resets the container at once to the 220 dp
                    // default height, with no animation.
                    autocompleteContainer.LayoutParameters.Height =
                        MeasurementConverter.ConvertDpToPixels(Context, autocompleteDefaultHeight);
                }
            }
        }

        private IMvxInteraction<bool> showScannerInteraction;

        /// <summary>
        /// The setter moves the Requested handler from the old interaction to the new one, so only
        /// the currently bound interaction can open the scanner and the handler is never attached
        /// twice.
        /// </summary>
        public IMvxInteraction<bool> ShowScannerInteraction
        {
            get => showScannerInteraction;
            set
            {
                if (showScannerInteraction != null)
                {
                    showScannerInteraction.Requested -= OnShowScannerInteractionRequested;
                }
                showScannerInteraction = value;
                if (showScannerInteraction != null)
                {
                    showScannerInteraction.Requested += OnShowScannerInteractionRequested;
                }
            }
        }
        private IMvxInteraction hideScannerInteraction;

        /// <summary>
        /// Follows the same swap pattern as ShowScannerInteraction, so rebinding leaves exactly one
        /// subscription for hiding the scanner.
        /// </summary>
        public IMvxInteraction HideScannerInteraction
        {
            get => hideScannerInteraction;
            set
            {
                if (hideScannerInteraction != null)
                {
                    hideScannerInteraction.Requested -= OnHideScannerInteractionRequested;
                }
                hideScannerInteraction = value;
                if (hideScannerInteraction != null)
                {
                    hideScannerInteraction.Requested += OnHideScannerInteractionRequested;
                }
            }
        }
        
        #region Setup UI

        private void SetupProductListView()
        {
            productsListView = View?.FindViewById<MvxListView>(Resource.Id.productsListView);
            // Every change of scroll state, including the stop of a fling, reports the product
            // shown at the bottom edge.
            productsListView.ScrollStateChanged += async (o, args) => await ListViewOnScrollStateChanged(o, args);
        }
        
        private void SetupAutocompletionView()
        {
            autocompleteContainer = View?.FindViewById<LinearLayout>(Resource.Id.autocompleteContainer);
            // The container starts out gone, so the first request to show suggestions runs a
            // fade-in from alpha 0.
            autocompleteContainer.Visibility = ViewStates.Gone;
            autocompleteListView = View?.FindViewById<MvxListView>(Resource.Id.autocompleteListView);
            // The adapter doubles as the click listener, so a tapped row reaches its OnItemClick.
            searchAutocompleteListViewAdapter = new SearchAutocompleteListViewAdapter(Activity, BindingContext, autocompleteListView);
            autocompleteListView.OnItemClickListener = searchAutocompleteListViewAdapter;
            autocompleteListView.Adapter = searchAutocompleteListViewAdapter;

            var set = this.CreateBindingSet<SearchFragment, SearchViewModel>();
            set.Bind(this)
                .For(nameof(ShouldShowAutocompleteResults))
                .To(vm => vm.ShouldShowAutocompleteResults);
            // This property and the adapter's ItemsSource below use the same source and the same
            // ListViewGroup converter, so the height logic and the list see the same grouped rows.
            set.Bind(this)
                .For(nameof(AutocompleteResults))
                .To(vm => vm.AutocompleteResults)
                .WithConversion("ListViewGroup");
            set.Bind(this)
                .For(nameof(IsAutocompleteLoading))
                .To(vm => vm.IsAutocompleteLoading);
            // The current query is pushed into the adapter so that matching text can be
            // highlighted in each row.
            set.Bind(searchAutocompleteListViewAdapter)
                .For(nameof(SearchAutocompleteListViewAdapter.AutocompleteText))
                .To(vm => vm.SearchBarViewModel.SearchQuery);
            set.Bind(searchAutocompleteListViewAdapter)
                .For(o => o.OnItemClickCommand)
                .To(vm => vm.SelectAutocompleteItemCommand);
            set.Bind(searchAutocompleteListViewAdapter)
                .For(o => o.ItemsSource)
                .To(vm => vm.AutocompleteResults)
                .WithConversion("ListViewGroup");
            set.Apply();
        }

        private void SetupScannerOverlayView()
        {
            var scannerView = View?.FindViewById<ScannerView>(Resource.Id.scannerView);
            if (scannerView != null)
                scannerView.OnFlashButtonClicked += OnScannerFlashButtonClickHandler;
        }
        #endregion
        /// <summary>
        /// Uses the product list's LastVisiblePosition as an index into ModelList. A position of -1
        /// (nothing visible) or one past the end, such as 12 with 10 models, is skipped, so only a
        /// real model is passed to ProductAppearingCommand.
        /// </summary>
        private async Task ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs scrollStateChangedEventArgs)
        {
            if (sender is MvxListView listView && listView.Adapter != null)
            {
                if (ViewModel?.ModelList != null)
                {
                    var bottomItem = productsListView.LastVisiblePosition;
                    if (0 <= bottomItem && bottomItem < ViewModel.ModelList.Count)
                    {
                        await ViewModel.ProductAppearingCommand.ExecuteAsync(ViewModel.ModelList[bottomItem]);
                    }
                }
            }
        }

        /// <summary>
        /// Work is moved to the UI thread before touching views. A true value waits
        /// animationDuration first, a false value goes on at once. Below Android M runtime
        /// permissions do not exist, so the scanner is shown directly.
        /// </summary>
        private void OnShowScannerInteractionRequested(object sender, MvxValueEventArgs<bool> eventArgs)
        {
            Activity.RunOnUiThread(() =>
            {
                if (eventArgs.Value)
                {
                    new Handler().PostDelayed((() =>
                    {
                        if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                        {
                            ShowScannerView();
                            return;
                        }
                        
                        GetCameraPermission();                       
                    }), animationDuration);
                }
                else
                {
                    if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                    {
                        ShowScannerView();
                        return;
                    }
                        
                    GetCameraPermission();                       
                }
            });
        }

        private void OnHideScannerInteractionRequested(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(HideScanView);
        }

        private void GetCameraPermission()
        {
            // When the permission is already granted the scanner opens at once; otherwise the
            // system dialog is shown and the answer arrives in OnRequestPermissionsResult.
            if (Activity.CheckSelfPermission(Manifest.Permission.Camera) == Permission.Granted)
            {
                ShowScannerView();
                return;
            }
            RequestPermissions(new[] { Manifest.Permission.Camera }, cameraPermissionRequestCode);
        }
        
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the camera permission is requested, so only the first result is checked; a
            // denial leaves the scanner closed and does nothing else.
            if (requestCode == cameraPermissionRequestCode && grantResults != null && grantResults.Length > 0)
            {
                if (grantResults[0] == Permission.Granted)
                {
                    ShowScannerView();
                }
            }
        }

        /// <summary>
        /// The camera is created and started before any animation. If a text field has focus, the
        /// keyboard is dismissed, the autocomplete container is hidden without animation, and the
        /// slide starts animationDuration later, once the keyboard has gone.
        /// </summary>
        private void ShowScannerView()
        {
            if (isScanViewShown)
            {
                return;
            }

            // Builds the camera source on the first show only; later shows reuse it until
            // OnDestroyView releases it.
            CreateScannerSurfaceViewIfNeeded();

            StartScannerSurfaceViewScanning();

            if (Activity?.CurrentFocus is EditText)
            {
                DismissKeyboard();
                Activity.CurrentFocus?.ClearFocus();
                AnimateAutocompleteContainer(false, false);
                new Handler().PostDelayed(() =>
                {
                    AnimateScanViewPresentation(true, () => { isScanViewShown = true; });
                }, animationDuration);
                return;
            }

            AnimateScanViewPresentation(true, () => { isScanViewShown = true; });
        }

        private void HideScanView()
        {
            if (!isScanViewShown)
            {
                return;
            }

            // The camera stops only after the slide back ends plus a further 150 ms (250 minus
            // 100), so the preview stays live while it moves out of view.
            AnimateScanViewPresentation(false, () =>
            {
                new Handler().PostDelayed(() =>
                {
                    cameraSource?.Stop();
                    cameraSourcePreview.Visibility = ViewStates.Gone;
                    isScanViewShown = false;
                }, animationDuration - 100);
            });
        }

        /// <summary>
        /// Builds the camera source once. For a 1080 × 2400 screen the requested preview size is
        /// 1080 × 800, a third of the height. A detector that is not yet operational is only
        /// logged, and the camera source is built anyway.
        /// </summary>
        private void CreateScannerSurfaceViewIfNeeded()
        {
            if (cameraSource != null)
            {
                return;
            }

            var widthPixels = Context.Resources?.DisplayMetrics.WidthPixels ?? 0;
            var heightPixels = (Context.Resources?.DisplayMetrics.HeightPixels ?? 0) / 3;

            //  Prepare the barcode detector
            BarcodeDetector barcodeDetector = new BarcodeDetector.Builder(Android.App.Application.Context).Build();
            // Detections go to trackers made by TrackerFactory, which is handed this fragment as
            // the barcode listener.
            barcodeDetector.SetProcessor(new MultiProcessor.Builder(new TrackerFactory(this)).Build());
            //  Validate the barcode detector
            if (!barcodeDetector.IsOperational)
            {
                Logger.LogInfo("Barcode detector dependencies are not yet available.");
            }


            cameraSource = new CameraSource
                .Builder(Android.App.Application.Context, barcodeDetector)
                .SetRequestedPreviewSize(widthPixels, heightPixels)
                .SetFacing(CameraFacing.Back)
                .SetRequestedFps(15.0f)
                .Build();
        }

        private void StartScannerSurfaceViewScanning()
        {
            // Both the preview and the camera source are started; OnResume calls this again to
            // restart a scanner that was open when the fragment paused.
            cameraSourcePreview.Visibility = ViewStates.Visible;
            cameraSourcePreview.Start(cameraSource);
            cameraSource.Start();
        }

        /// <summary>
        /// The header bar moves to an absolute offset, minus its own height when presented and 0
        /// when hidden. The keyboard touch view moves by a relative amount instead, down by its
        /// height when presented and up when hidden, so presentations and dismissals must alternate
        /// or it drifts. The completion is attached only to the touch view's animation, which runs
        /// for the same duration as the bar's.
        /// </summary>
        private void AnimateScanViewPresentation(bool isPresented, Action completion = null)
        {
            var barView = View?.FindViewById(Resource.Id.barLinearLayout);
            var yTranslation = isPresented ? -barView.Height : 0;
            barView.Animate()
                .TranslationY(yTranslation)
                .SetInterpolator(new AccelerateInterpolator())
                .SetDuration(animationDuration);

            var keyboardTouchView = View?.FindViewById(Resource.Id.keyboardTouchView);
            var heightForMove = (isPresented ? 1 : -1) * keyboardTouchView.Height;
            var animator = keyboardTouchView.Animate()
                .TranslationYBy(heightForMove)
                .SetInterpolator(new AccelerateInterpolator())
                .SetDuration(animationDuration);

            if (completion != null)
            {
                animator.WithEndAction(new Java.Lang.Runnable(completion));
            }
        }

        private void OnScannerFlashButtonClickHandler(object sender, EventArgs e)
        {
            // Torch control through CameraManager needs Android M or later, and it is only offered
            // once the scanner camera exists.
            if (cameraSource != null && Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                //  Toggles the flash
                CameraManager manager = (CameraManager) Activity.GetSystemService(Context.CameraService);
                try
                {
                    // Uses the first camera id the system lists.
                    String cameraId = manager.GetCameraIdList()[0];
                    manager.SetTorchMode(cameraId, !isTurnOnFlash);
                    isTurnOnFlash = !isTurnOnFlash;
                }
                catch (CameraAccessException e1)
                {
                    // On an access error the stack trace is printed and isTurnOnFlash keeps its
                    // previous value.
                    e1.PrintStackTrace();
                }
            }
        }

        protected override void DismissKeyboardAction()
        {
            ((View?.FindViewById(Resource.Id.searchHeaderView)) as SearchHeaderView)?.ClearFocus();
            base.DismissKeyboardAction();
        }

        protected override void AddKeyboardTouchView(ViewGroup rootLayout)
        {
            base.AddKeyboardTouchView(rootLayout);
            // The header bar is raised above the added touch view only while the scanner is
            // hidden, so the bar stays usable.
            if (!isScanViewShown)
            {
                var keyboardView = View?.FindViewById(Resource.Id.barLinearLayout);
                keyboardView?.BringToFront();
            }
        }

        #region Animations

        /// <summary>
        /// Returns early when both visibility and alpha already match the target, so repeated
        /// binding updates do not restart the fade. The non-animated path sets alpha and visibility
        /// directly.
        /// </summary>
        private void AnimateAutocompleteContainer(bool show, bool animated = true)
        {
            var newVisibility = show ? ViewStates.Visible : ViewStates.Gone;
            var newAlpha = show ? 1f : 0f;
            if (newVisibility == autocompleteContainer.Visibility && newAlpha == autocompleteContainer.Alpha)
            {
                return;
            }

            if (animated)
            {
                // A gone view is not drawn and would not run the fade, so a fade-in makes the
                // container visible before it starts.
                if (show)
                {
                    autocompleteContainer.Visibility = ViewStates.Visible;
                }
                var alphaAnimation =
                    AnimatorsHelper.AlphaAnimation(show ? 0f : 1f, show ? 1f : 0f, animationDuration);
                // Alpha is applied only at the end, so a hiding container stays visible while it
                // fades.
                alphaAnimation.AnimationEnd += (s, ea) =>
                {
                    autocompleteContainer.Visibility = newVisibility;
                    autocompleteContainer.Alpha = newAlpha;
                };
                autocompleteContainer.StartAnimation(alphaAnimation);
            }
            else
            {
                autocompleteContainer.Alpha = newAlpha;
                autocompleteContainer.Visibility = newVisibility;
            }
        }

        #endregion

        #region View/keyboard sizing

        public override void OnResume()
        {
            base.OnResume();
            AddGlobalLayoutListenerToRootView();
            // The preview keeps its visibility through OnPause, so a visible preview means the
            // scanner was open and the camera is started again.
            if (cameraSource != null && cameraSourcePreview?.Visibility == ViewStates.Visible)
            {
                StartScannerSurfaceViewScanning();
            }
        }

        public override void OnPause()
        {
            // Stopping the camera on pause frees it while the fragment is not in the foreground.
            cameraSource?.Stop();
            base.OnPause();
        }

        public override void OnStop()
        {
            // Paired with the listener registration in OnResume.
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            // Unhooks the flash handler and releases the camera. Setting cameraSource to null
            // makes the next show build a new one, and resetting the flag lets that show run.
            var scannerView = View?.FindViewById<ScannerView>(Resource.Id.scannerView);
            if (scannerView != null)
                scannerView.OnFlashButtonClicked -= OnScannerFlashButtonClickHandler;
            cameraSource?.Release();
            cameraSource = null;
            isScanViewShown = false;
            base.OnDestroyView();
        }

        /// <summary>
        /// Measures the height cap only once, and only while the keyboard appears open. The
        /// keyboard counts as open when the covered height is more than 15% of the root. For
        /// example, with a root of 2400 and a display bottom of 1500 the difference is 900, above
        /// 360; with the header bottom at 300 and 44 dp being 132 px, the cap is 1500 − 300 − 132 =
        /// 1068.
        /// </summary>
        public override void OnGlobalLayout()
        {
            base.OnGlobalLayout();
            if (isMaximumAutocompleteContainerHeightCalculated)
            {
                return;
            }

            if (Activity.Window == null)
            {
                return;
            }

            var rootView = (ViewGroup) Activity.Window.DecorView;
            if (rootView == null) { return; }
            var viewGroup = (ViewGroup) rootView.GetChildAt(0);
            if ((viewGroup != null ? viewGroup.RootView : null) != null)
            {
                var displayFrame = new Rect();
                viewGroup.GetWindowVisibleDisplayFrame(displayFrame);
                var heightDiff = viewGroup.RootView.Height - displayFrame.Bottom;
                if (heightDiff > viewGroup.RootView.Height * 0.15)
                {
                    var barView = View?.FindViewById<SearchHeaderView>(Resource.Id.searchHeaderView);
                    maximumAutocompleteContainerHeight =
                        displayFrame.Bottom - (barView?.Bottom ?? 0) -
                        MeasurementConverter.ConvertDpToPixels(Context, keyboardTouchViewMinimumHeight);
                    isMaximumAutocompleteContainerHeightCalculated = true;
                }
            }
        }

        #endregion

        public void OnNewBarcode(int idValue, Barcode barcode)
        {
            // Passes the raw value and the format name to the view model as one tuple.
            ViewModel.PerformScanCommand.Execute((barcode.RawValue, barcode?.Format.ToString()));
        }

        public void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }

        #region Custom Adapter List View

        /// <summary>
        /// Chooses a row layout for each autocomplete cell kind and highlights the typed query
        /// inside it.
        /// </summary>
        private class SearchAutocompleteListViewAdapter : MvxAdapter, AdapterView.IOnItemClickListener
        {
            private MvxListView listView;

            public string AutocompleteText { get; set; }

            public IMvxCommand OnItemClickCommand { get; set; }

            private StyleSpan boldStyleSpan = new StyleSpan(TypefaceStyle.Bold);

            private ForegroundColorSpan foregroundColorSpan = new ForegroundColorSpan(AppColors.PrimaryColor.ToNativeColor());

            public SearchAutocompleteListViewAdapter(Context context, IMvxAndroidBindingContext bindingContext, MvxListView listView) :
                base(context, bindingContext)
            {
                this.listView = listView;
            }

            /// <summary>
            /// Inflates every row without a recycled view and measures it with unspecified
            /// constraints (0, 0), adds up the measured heights, then adds dividers and the list's
            /// top and bottom padding.
            /// </summary>
            public int CalculateListViewHeightBasedOnChildren()
            {
                var totalHeight = 0;
                for (var i = 0; i < Count; i++)
                {
                    var item = GetView(i, null, listView);
                    item.Measure(0, 0);
                    totalHeight += item.MeasuredHeight;
                }

                totalHeight += (listView.DividerHeight * Count - 1);
                totalHeight += listView.PaddingBottom + listView.PaddingTop;
                return totalHeight;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // Footers, product rows, trending rows, other content rows and headers (cells with
                // no ViewModel) each get their own layout; anything else uses the default row.
                if (dataContext is FlatListCellViewModel flatListCellViewModel)
                {
                    View view;
                    if (flatListCellViewModel.IsFooter)
                    {
                        view = base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.list_footer_item_default_autocomplete);
                    }
                    else if (flatListCellViewModel.ViewModel != null)
                    {
                        if (flatListCellViewModel.ViewModel is AutocompleteProduct autocompleteProduct)
                        {
                            view = base.GetBindableView(convertView, autocompleteProduct, parent, Resource.Layout.list_item_default_autocomplete_product);
                            var titleTextView = view.FindViewById<TextView>(Resource.Id.title);
                            SetupText(titleTextView, autocompleteProduct.Title);
                            var productIdCodeTextView = view.FindViewById<TextView>(Resource.Id.productCode);
                            // The configuration service is resolved for each product row, and its
                            // flag decides whether the product code or the product number is
                            // shown.
                            var appConfigurationService = MvvmCross.Mvx.IoCProvider.Resolve<IAppConfigurationService>();
                            SetupText(productIdCodeTextView, autocompleteProduct.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber));
                        }
                        else if (flatListCellViewModel.ViewModel is SearchAutocompleteBaseCellViewModel baseCellViewModel)
                        {
                            // The custom row gets its data context and the query to bold in its
                            // title.
                            view = base.GetBindableView(convertView, baseCellViewModel, parent, Resource.Layout.list_item_default_autocomplete_trending_items);
                            (view as SearchAutocompleteListDefaultItem).DataContext = baseCellViewModel;
                            (view as SearchAutocompleteListDefaultItem).BoldTitleSubstring = AutocompleteText;
                        }
                        else
                        {
                            view = base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.list_item_default_autocomplete);
                        }
                    }
                    else
                    {
                        view = base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.list_header_item_default_autocomplete);
                    }

                    return view;
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.list_item_default_autocomplete);
            }

            /// <summary>
            /// Colors and bolds the first case-insensitive match of the query. For example, "Steel
            /// Bolt" with the query "bolt" matches at index 6, so spans cover characters 6 to 10.
            /// Text with no match is set unstyled.
            /// </summary>
            private void SetupText(TextView textView, string text)
            {
                var startIndex = text.IndexOf(AutocompleteText, StringComparison.OrdinalIgnoreCase);
                var length = AutocompleteText.Length;
                var ss = new SpannableString(text);
                if (startIndex != -1)
                {
                    ss.SetSpan(foregroundColorSpan, startIndex, startIndex + length, SpanTypes.ExclusiveExclusive);
                    ss.SetSpan(boldStyleSpan, startIndex, startIndex + length, SpanTypes.ExclusiveExclusive);
                }
                textView.SetText(ss, TextView.BufferType.Spannable);
            }

            /// <summary>
            /// With no bound command clicks are ignored; otherwise the cell's inner ViewModel is
            /// passed on, which is null for header cells.
            /// </summary>
            public void OnItemClick(AdapterView parent, View view, int position, long id)
            {
                if (OnItemClickCommand == null)
                {
                    return;
                }

                if (GetRawItem(position) is FlatListCellViewModel flatListCellViewModel)
                {
                    OnItemClickCommand.Execute(flatListCellViewModel.ViewModel);
                }
            }
        }
        #endregion
    }
}
