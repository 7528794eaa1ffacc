/*
 * Shows a job quote's details as a list whose quantity rows the user can edit. Once the view
 * exists, the fragment styles the toolbar, binds its title to the view model, and binds the list's
 * items to the view model's DataSource. The nested adapter picks a row layout for each item: a
 * footer, an editable job quote line, or the base adapter's view for anything else. It listens to
 * every quantity field and tracks which one has focus. When the keyboard's Done action fires in
 * that field, the adapter passes the field's text to the line tagged on it and tints the row by
 * whether the quantity is valid.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Fragments.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;
using System;

namespace Jalnotec.Commerce.Droid.Fragments.Cart
{
    /// <summary>
    /// MvvmCross presents this fragment inside the content_frame container of the view that hosts
    /// MainViewModel.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    [Android.Runtime.Register("JobQuoteDetailsFragment")]
    [MvxFragmentPresentation(typeof(Commerce.Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame)]
    public class JobQuoteDetailsFragment : BaseFragment<JobQuoteDetailsViewModel>
    {
        #region Variables

        /// <summary>
        /// Created in SetupCartLineListView and held here for the fragment's lifetime; it stays
        /// null if the layout has no list_cartLines view.
        /// </summary>
        private JobQuoteDetailsAdapter jobQuoteDetailsAdapter;
        #endregion

        #region Properties

        protected override ImageButton OverflowMenuButton => View?.FindViewById<ImageButton>(Resource.Id.button_overflow);

        protected override int FragmentId => Resource.Layout.fragment_job_quote_details;

        protected override bool HasBackButton => true;

        #endregion

        #region Private and protected methods

        /// <summary>
        /// The toolbar and list setup run after the base call because both find their controls
        /// through View.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupCartLineListView();
        }

        /// <summary>
        /// The root view's global layout listener is added on every resume and removed in OnStop,
        /// so each addition has a matching removal.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            AddGlobalLayoutListenerToRootView();
        }

        /// <summary>
        /// The keyboard is dismissed and the listener removed before base.OnStop runs.
        /// </summary>
        public override void OnStop()
        {
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();

            base.OnStop();
        }

        protected override void OnDataLoaded()
        {
            base.OnDataLoaded();
            RemoveKeyboardTouchViewIfNeeded();
        }

        private void SetupToolbar()
        {
            // If the layout has no toolbar_default view, the cast yields null and the styling
            // below is skipped.
            var applyToolbar = (Droid.Helpers.DefaultToolbar)View?.FindViewById(Resource.Id.toolbar_default);

            if (applyToolbar != null)
            {
                applyToolbar.HasBackButton = HasBackButton;
                applyToolbar.HasListOptions = false;
                applyToolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                applyToolbar.SetBackgroundColor(Android.Graphics.Color.White);
                applyToolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }

            var bindingSet = this.CreateBindingSet<JobQuoteDetailsFragment, JobQuoteDetailsViewModel>();

            // Binds the toolbar text to the view model's Title, so the title follows changes to
            // Title.
            bindingSet.Bind(applyToolbar).For(toolbar => toolbar.TitleText).To(vm => vm.Title);
            bindingSet.Apply();
        }

        protected void SetupCartLineListView()
        {
            var list = View?.FindViewById<MvxListView>(Resource.Id.list_cartLines);
            if (list != null)
            {
                // No QuoteDetailsMessageViewModel handler is passed, so this adapter has no
                // message callback into the fragment.
                jobQuoteDetailsAdapter = new JobQuoteDetailsAdapter(Activity, BindingContext, null);
                list.Adapter = jobQuoteDetailsAdapter;

                var bindingSet = this.CreateBindingSet<JobQuoteDetailsFragment, JobQuoteDetailsViewModel>();
                // The converter registered as "ListViewGroup" turns DataSource into the items the
                // adapter renders; GetQuoteDetailsBindableView receives each one as a
                // FlatListCellViewModel.
                bindingSet.Bind(jobQuoteDetailsAdapter).For(o => o.ItemsSource).To(vm => vm.DataSource)
                    .WithConversion("ListViewGroup", null);
                bindingSet.Apply();
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// Acts as the focus-change and editor-action listener for every quantity field it creates,
        /// so one instance holds the editing state for the whole list.
        /// </summary>
        private class JobQuoteDetailsAdapter : BaseQuoteDetailsAdapter, Android.Views.View.IOnFocusChangeListener, Android.Widget.TextView.IOnEditorActionListener
        {
            #region Variables

            /// <summary>
            /// The quantity field that has focus right now, or null. Done actions from any other
            /// field are ignored.
            /// </summary>
            private EditText currentEditText;

            #endregion

            #region Constructor

            public JobQuoteDetailsAdapter(Context context, IMvxAndroidBindingContext bindingContext, EventHandler<QuoteDetailsMessageViewModel> eventHandler)
                : base(context, bindingContext, eventHandler)
            {
            }
            #endregion

            #region Overrides

            /// <summary>
            /// The type of item.ViewModel picks the layout. Footers are checked first, then job
            /// quote lines, and every other type goes to the base adapter.
            /// </summary>
            public override MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl GetQuoteDetailsBindableView(View convertView, ViewGroup parent, FlatListCellViewModel item)
            {
                MvxFrameControl resultView;
                if (item.ViewModel is QuoteDetailsFooterViewModel)
                {
                    resultView = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.row_quote_details_footer);
                }
                else if (item.ViewModel is JobQuoteLineViewModel jobQuoteLineViewModel)
                {
                    resultView = (MvxFrameControl)GetCustomBindableView(null, jobQuoteLineViewModel, parent, Resource.Layout.row_job_quote_details_line);
                    // DataContext is set explicitly so the bindings created below resolve against
                    // this line's view model.
                    resultView.DataContext = jobQuoteLineViewModel;

                    var txtJobOrderQty = resultView.FindViewById<EditText>(Resource.Id.text_quantity);
                    // The tag links the field back to its line, so ProcessUserInput can find which
                    // line to update from the focused field alone.
                    txtJobOrderQty.Tag = new QuantityTextTag(jobQuoteLineViewModel);

                    // Listeners are attached only when the field has none yet, so a field that
                    // already has one is not assigned again.
                    if (txtJobOrderQty.OnFocusChangeListener == null)
                    {
                        txtJobOrderQty.OnFocusChangeListener = this;
                        txtJobOrderQty.SetOnEditorActionListener(this);
                    }

                    var btnMenu = resultView.FindViewById<Commerce.Droid.Helpers.SvgImageButton>(Resource.Id.button_menu);                    

                    var bindingSet = resultView.CreateBindingSet<MvxFrameControl, JobQuoteLineViewModel>();
                    // The binding is OneWay, so the field shows JobOrderQty but typing never
                    // writes back. Edits reach the line only through ProcessUserInput when Done is
                    // pressed.
                    bindingSet.Bind(txtJobOrderQty).For(t => t.Text).To(vm => vm.JobOrderQty).OneWay();
                    // The button is passed as the command parameter, so the command receives the
                    // button it was invoked from.
                    bindingSet.Bind(btnMenu).For("Click").To(vm => vm.JobQuoteLineAction).CommandParameter(btnMenu);
                    bindingSet.Bind(btnMenu).For("Visibility").To(o => o.ShowItemMenuButton).WithConversion("Visibility");
                    bindingSet.Apply();
                }
                else    //So we can still use base.GetQuoteDetailsBindableView for the summary
                {
                    resultView = base.GetQuoteDetailsBindableView(convertView, parent, item);
                }

                return resultView;
            }

            /// <summary>
            /// Returns true to consume Done only for the tracked field. Any other action or field
            /// returns false and keeps the default editor handling.
            /// </summary>
            public bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, Android.Views.KeyEvent e)
            {
                if (actionId == Android.Views.InputMethods.ImeAction.Done && v == currentEditText)
                {
                    ProcessUserInput();
                    HideKeyboard();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Example: field A gains focus and currentEditText becomes A. If field B then gains
            /// focus before A reports losing it, currentEditText becomes B, and A's later loss
            /// leaves B in place because A is no longer the tracked field.
            /// </summary>
            public void OnFocusChange(View v, bool hasFocus)
            {
                var isEditTextOrderQuantity = v.Id == Resource.Id.text_quantity;

                if (hasFocus)
                {
                    if (isEditTextOrderQuantity)
                    {
                        currentEditText = v as EditText;
                    }
                    else
                    {
                        currentEditText = null;
                    }
                }
                else
                {
                    if (currentEditText != null && currentEditText == v)
                    {
                        currentEditText = null;
                    }
                }
            }

            private void HideKeyboard()
            {
                // The input method manager is used only when the adapter's Context is an Activity,
                // because the window token comes from that activity's focused view.
                var manager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                if (Context is Activity activity)
                {
                    manager?.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
                }
            }

            /// <summary>
            /// Does nothing unless a quantity field has focus and its tag is a QuantityTextTag
            /// holding a line.
            /// </summary>
            public void ProcessUserInput()
            {
                if (!(currentEditText is null))
                {
                    QuantityTextTag category = currentEditText.Tag as QuantityTextTag;
                    if (!(category is null))
                    {
                        var jobQuoteLine = category.jobQuoteLine;
                        if (jobQuoteLine != null)
                        {
                            // The raw text is passed to the line unparsed, so an empty or
                            // non-numeric entry goes to the line as typed.
                            jobQuoteLine.InitiateChangeInQuantity(currentEditText.Text);
                            if (currentEditText.Parent is View view)
                            {
                                // IsValidJobOrderQty is read right after the change request, and
                                // the field's parent row turns light gray when the quantity is
                                // valid or the invalid color when it is not.
                                view.SetBackgroundColor(jobQuoteLine.IsValidJobOrderQty
                                    ? AppColors.LightGrayTextColor.ToNativeColor()
                                    : AppColors.InvalidColor.ToNativeColor());
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag holds Java objects. It lets the listener
        /// map a quantity field back to its job quote line.
        /// </summary>
        private class QuantityTextTag : Java.Lang.Object
        {
            public JobQuoteLineViewModel jobQuoteLine;

            public QuantityTextTag(JobQuoteLineViewModel jobQuoteLine)
            {
                this.jobQuoteLine = jobQuoteLine;
            }
        }
        #endregion
    }
}
