/*
 * Shows a proposed quote's details in a list where each quote line's quantity can be edited. Once
 * the view exists, the fragment styles the toolbar, binds its title, and binds the list's items to
 * the view model's DataSource. The adapter it creates forwards message items to the view model's
 * ViewMessageCommand through QuoteMessageAdapterOnItemClickEvent. The adapter builds a footer, an
 * editable quote line, or the base adapter's row for each item. It tracks the focused quantity
 * field, and on the keyboard's Done action it sends that field's text to the quote line tagged on
 * it.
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
    [Android.Runtime.Register("QuoteDetailsProposedFragment")]
    [MvxFragmentPresentation(typeof(Commerce.Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame)]
    public class QuoteDetailsProposedFragment : BaseFragment<QuoteDetailsProposedViewModel>
    {
        #region Variables

        /// <summary>
        /// Created in SetupListView; it stays null when the layout has no list_cartLines view.
        /// </summary>
        private QuoteDetailsProposedAdapter quoteDetailsAdapter;
        
        #endregion

        #region Properties

        protected override ImageButton OverflowMenuButton => View?.FindViewById<ImageButton>(Resource.Id.button_overflow);
        protected override int FragmentId => Resource.Layout.fragment_quote_details_proposed;
        protected override bool HasBackButton => true;

        #endregion

        #region Private and protected methods

        /// <summary>
        /// The toolbar and list setup run after the base call because both look up their controls
        /// through View.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupListView();
        }

        /// <summary>
        /// A global layout listener is added on each resume and removed in OnStop, so each addition
        /// has a matching removal.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            AddGlobalLayoutListenerToRootView();
        }

        /// <summary>
        /// The keyboard is dismissed and the listener removed before the base stop logic runs.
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
            // When toolbar_default is missing, the cast yields null and the styling is skipped.
            var applyToolbar = (Droid.Helpers.DefaultToolbar)View?.FindViewById(Resource.Id.toolbar_default);

            if (applyToolbar != null)
            {
                applyToolbar.HasBackButton = HasBackButton;
                applyToolbar.HasListOptions = false;
                applyToolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                applyToolbar.SetBackgroundColor(Android.Graphics.Color.White);
                applyToolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }

            var bindingSet = this.CreateBindingSet<QuoteDetailsProposedFragment, QuoteDetailsProposedViewModel>();

            // The toolbar's title text follows the view model's Title.
            bindingSet.Bind(applyToolbar).For(toolbar => toolbar.TitleText).To(vm => vm.Title);
            bindingSet.Apply();
        }

        #endregion Private and protected methods

        #region Setup

        protected void SetupListView()
        {
            var list = View?.FindViewById<MvxListView>(Resource.Id.list_cartLines);
            if (list != null)
            {
                // The adapter raises QuoteDetailsMessageViewModel events to
                // QuoteMessageAdapterOnItemClickEvent, which routes them to the view model.
                quoteDetailsAdapter = new QuoteDetailsProposedAdapter(Activity, BindingContext, QuoteMessageAdapterOnItemClickEvent);
                list.Adapter = quoteDetailsAdapter;

                var bindingSet = this.CreateBindingSet<QuoteDetailsProposedFragment, QuoteDetailsProposedViewModel>();
                // The "ListViewGroup" converter turns DataSource into the items the adapter
                // renders, each reaching GetQuoteDetailsBindableView as a FlatListCellViewModel.
                bindingSet.Bind(quoteDetailsAdapter).For(o => o.ItemsSource).To(vm => vm.DataSource)
                    .WithConversion("ListViewGroup", null);
                bindingSet.Apply();
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs ViewMessageCommand with the clicked message. The null-conditionals make this a
        /// no-op when ViewModel or the command is null.
        /// </summary>
        private void QuoteMessageAdapterOnItemClickEvent(object sender, QuoteDetailsMessageViewModel e)
        {
            ((BaseQuoteDetailsViewModel)ViewModel)?.ViewMessageCommand?.Execute(e);
        }

        #endregion

        #region Classes

        /// <summary>
        /// One adapter instance listens to all quantity fields, so it alone decides which field's
        /// edit is applied.
        /// </summary>
        private class QuoteDetailsProposedAdapter : BaseQuoteDetailsAdapter, Android.Views.View.IOnFocusChangeListener, Android.Widget.TextView.IOnEditorActionListener
        {
            #region Variables

            /// <summary>
            /// The quantity field that has focus, or null. Done actions from any other field are
            /// ignored.
            /// </summary>
            private EditText currentEditText;
            #endregion

            #region Constructor
            public QuoteDetailsProposedAdapter(Context context, IMvxAndroidBindingContext bindingContext, EventHandler<QuoteDetailsMessageViewModel> eventHandler)
              : base(context, bindingContext, eventHandler)
            {
            }

            #endregion
            #region Overrides

            /// <summary>
            /// Footers are matched first, then quote lines; every other item type, such as the
            /// summary, uses the base adapter's view.
            /// </summary>
            public override MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl GetQuoteDetailsBindableView(View convertView, ViewGroup parent, FlatListCellViewModel item)
            {
                MvxFrameControl resultView;
                if (item.ViewModel is QuoteDetailsFooterViewModel)
                {
                    resultView = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.row_quote_details_footer);
                }
                else if (item.ViewModel is QuoteLineViewModel quoteLineViewModel)
                {
                    resultView = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.row_quote_details_line_editable);
                    // DataContext is set so the menu button bindings below resolve against this
                    // quote line.
                    resultView.DataContext = quoteLineViewModel;

                    // The quantity field gets no binding in this method, so its edits reach the
                    // line only through ProcessUserInput.
                    var txtQuantity = resultView.FindViewById<EditText>(Resource.Id.text_quantity);
                    txtQuantity.Tag = new QuantityTextTag(quoteLineViewModel);

                    // Listeners are attached only when the field has none yet, so a field that
                    // already has one is not assigned again.
                    if (txtQuantity.OnFocusChangeListener == null)
                    {
                        txtQuantity.OnFocusChangeListener = this;
                        txtQuantity.SetOnEditorActionListener(this);
                    }

                    var lineActionButton = resultView.FindViewById<Commerce.Droid.Helpers.SvgImageButton>(Resource.Id.button_menu);                    

                    var bindingSet = resultView.CreateBindingSet<MvxFrameControl, QuoteLineViewModel>();

                    // The menu button is its own command parameter, so QuoteLineAction knows which
                    // button invoked it.
                    bindingSet.Bind(lineActionButton).For("Click").To(vm => vm.QuoteLineAction).CommandParameter(lineActionButton);
                    bindingSet.Bind(lineActionButton).For("Visibility").To(o => o.ShowItemMenuButton).WithConversion("Visibility");
                    bindingSet.Apply();
                }
                else    //So we can still use base.GetQuoteDetailsBindableView for the summary
                {
                    resultView = base.GetQuoteDetailsBindableView(convertView, parent, item);
                }

                return resultView;
            }

            /// <summary>
            /// Consumes Done only from the tracked field by returning true. Other actions and
            /// fields return false so default handling continues.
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
            /// Example: field A gains focus and currentEditText becomes A. If field B gains focus
            /// before A reports losing it, currentEditText becomes B, and A's later loss leaves B
            /// tracked because A no longer matches.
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
                // since the window token comes from that activity's focused view.
                var manager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                if (Context is Activity activity)
                {
                    manager?.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
                }
            }

            /// <summary>
            /// Does nothing unless a quantity field has focus and its tag is a QuantityTextTag.
            /// </summary>
            public void ProcessUserInput()
            {
                if (!(currentEditText is null))
                {
                    QuantityTextTag category = currentEditText.Tag as QuantityTextTag;
                    if (!(category is null))
                    {
                        var newQuantity = currentEditText.Text;
                        var quoteLine = category.quoteLine;
                        if (quoteLine != null)
                        {
                            // The unparsed field text goes to the line, so an empty or non-numeric
                            // entry reaches the line as typed. Unlike the job quote list, no row
                            // color is changed here.
                            quoteLine.InitiateChangeInQuantity(newQuantity);
                        }                      
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Subclasses Java.Lang.Object because View.Tag holds Java objects. It maps a quantity
        /// field back to its quote line.
        /// </summary>
        private class QuantityTextTag : Java.Lang.Object
        {
            public QuoteLineViewModel quoteLine;

            public QuantityTextTag(QuoteLineViewModel quoteLine)
            {
                this.quoteLine = quoteLine;
            }
        }
        #endregion
    }
}
