/*
 * Shows a full-screen fragment for editing a quote's pricing as a flat list of cells. The adapter
 * picks a layout from each cell's inner view model type. Each price-break row has start-quantity,
 * end-quantity and price fields. The adapter makes itself the focus and editor-action listener of
 * every such field and remembers the last one that gained focus. ProcessUserInput passes that
 * field's text to its row's view model. It runs when Done is pressed in that field, and when the
 * fragment's keyboard touch view is removed. OnResume and OnPause add and remove the root-view
 * layout listener in matching pairs, and the keyboard is dismissed before pausing.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Quote
{
    [FullscreenFragmentPresentation(FragmentContentId = Resource.Id.fullscreen, ActivityHostViewModelType = typeof(MainViewModel), AddToBackStack = false, IsCacheableFragment = false)]
    [Register(nameof(QuotePricingFragment))]
    public class QuotePricingFragment : BaseFragment<QuotePricingViewModel>
    {
        /// <summary>
        /// Set in OnViewCreated, which RemoveKeyboardTouchViewIfNeeded relies on, since it calls
        /// through this field to save pending input.
        /// </summary>
        private QuotePricingItemsAdapter Adapter;
        protected override int FragmentId => Resource.Layout.quotepricing_fragment_view;
        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var listView = view.FindViewById<MvxListView>(Resource.Id.listViewAddresses);
            Adapter = new QuotePricingItemsAdapter(this, (IMvxAndroidBindingContext)this.BindingContext);
            listView.Adapter = this.Adapter;

            var cancelButton = view.FindViewById<Button>(Resource.Id.buttonRed);
            var saveButton = view.FindViewById<Button>(Resource.Id.buttonGreen);
            // Both footer buttons take the app's primary colour instead of their layout colours.
            cancelButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
            saveButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());

            var bindingSet = this.CreateBindingSet<QuotePricingFragment, QuotePricingViewModel>();
            bindingSet.Apply();
        }

        public override void OnResume()
        {
            base.OnResume();
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnPause()
        {
            // Closing the keyboard first lets its own handling run while the layout listener is
            // still attached.
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnPause();
        }

        protected override void RemoveKeyboardTouchViewIfNeeded()
        {
            base.RemoveKeyboardTouchViewIfNeeded();
            // Removing the touch view means the user tapped away from the keyboard, so the field
            // being edited is saved with a UI update.
            Adapter.ProcessUserInput();
        }

        private class QuotePricingItemsAdapter : MvxAdapter, View.IOnFocusChangeListener, TextView.IOnEditorActionListener
        {
            private readonly QuotePricingFragment fragment;
            /// <summary>
            /// Set whenever a price-break field gains focus and never cleared on focus loss, so the
            /// last field touched stays the one ProcessUserInput saves.
            /// </summary>
            private EditText currentEditText;
            /// <summary>
            /// A single footer view reused on every call. It is inflated with a null convertView,
            /// so it never takes over another row's recycled view.
            /// </summary>
            private MvxFrameControl footerButtonsView;

            public QuotePricingItemsAdapter(QuotePricingFragment fragment, IMvxAndroidBindingContext bindingContext)
                : base(fragment.Context, bindingContext)
            {
                this.fragment = fragment;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel cellViewModel)
                {
                    MvxFrameControl view = null;
                    // A cell with a group title gets the section header layout.
                    if (!string.IsNullOrEmpty(cellViewModel.GroupTitle))
                    {
                        // This returns early, skipping the data-context assignment at the end, so
                        // header layouts bind to the wrapper itself.
                        return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
                    }
                    else
                    {
                        if (cellViewModel.ViewModel is QuotePricingQuoteLineViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel.ViewModel, parent, Resource.Layout.quotepricingquoteline_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is QuoteLinePricingItemPricesViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel.ViewModel, parent, Resource.Layout.quotepricingitemprices_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is QuoteLinePricingPriceBreakItemViewModel priceBreakViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel.ViewModel, parent, Resource.Layout.quotepricingprice_frame_cell_view);

                            // The delete icon is styled on every call because a recycled row may
                            // come from any layout path.
                            var deleteButton = view.FindViewById<SvgImageView>(Resource.Id.deleteButtonImage);
                            deleteButton.TintColor = AppColors.PrimaryColor;
                            deleteButton.ImagePath = "close.svg";

                            var startQty = view.FindViewById<EditText>(Resource.Id.startQtyEditText);
                            var endQty = view.FindViewById<EditText>(Resource.Id.endQtyEditText);
                            var price = view.FindViewById<EditText>(Resource.Id.priceEditText);

                            // A recycled row already has the listener, so the listener is set only
                            // the first time this EditText is seen; the tag is set on every call.
                            if (startQty != null && startQty.OnFocusChangeListener == null)
                            {
                                startQty.OnFocusChangeListener = this;
                                startQty.SetOnEditorActionListener(this);
                            }

                            if (startQty != null)
                            {
                                // A new tag is made each time, so a recycled field always points
                                // at the break it now shows and not the one it showed before.
                                startQty.Tag = new EditTextTag(priceBreakViewModel);
                            }

                            if (endQty != null && endQty.OnFocusChangeListener == null)
                            {
                                endQty.OnFocusChangeListener = this;
                                endQty.SetOnEditorActionListener(this);
                            }

                            if (endQty != null)
                            {
                                endQty.Tag = new EditTextTag(priceBreakViewModel);
                            }

                            if (price != null && price.OnFocusChangeListener == null)
                            {
                                price.OnFocusChangeListener = this;
                                price.SetOnEditorActionListener(this);
                            }

                            if (price != null)
                            {
                                price.Tag = new EditTextTag(priceBreakViewModel);
                            }

                            // Only a newly made row is bound; a recycled row's bindings follow its
                            // new break, and the delete button runs that break's own delete.
                            if (view != convertView)
                            {
                                var bindingSet = view.CreateBindingSet<MvxFrameControl, QuoteLinePricingPriceBreakItemViewModel>();
                                bindingSet.Bind(deleteButton).For("Click").To(vm => vm.DeleteItemButton);
                                // The text bindings are one-way, so typing does not reach the view
                                // model until ProcessUserInput calls the Change methods.
                                bindingSet.Bind(startQty).To(vm => vm.StartQtyDisplay).OneWay();
                                bindingSet.Bind(endQty).To(vm => vm.EndQtyDisplay).OneWay();
                                bindingSet.Bind(price).To(vm => vm.PriceDisplay).OneWay();
                                bindingSet.Bind(endQty).For(v => v.Enabled).To(vm => vm.EndQtyEnabled).OneWay();
                                bindingSet.Apply();
                            }

                            // Only the start-quantity field gets a maximum length, and the filter
                            // is set again on every call.
                            startQty.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(CoreConstants.ProductQuantityTextMaxLenght) });
                        }
                        else if (cellViewModel.ViewModel is QuoteLinePricingFooterViewModel)
                        {
                            // A new footer is made on first use, or when the cached one has lost
                            // its data context.
                            if (footerButtonsView == null || footerButtonsView.DataContext == null)
                            {
                                footerButtonsView = (MvxFrameControl)base.GetBindableView(null, cellViewModel.ViewModel, parent, Resource.Layout.quotepricingfooter_frame_cell_view);
                                footerButtonsView.DataContext = dataContext;
                            }

                            view = footerButtonsView;
                        }
                        else
                        {
                            // An inner view model of any other type falls back to the
                            // section-header layout, bound to its inner view model.
                            view = (MvxFrameControl)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
                        }
                    }

                    // Each non-header branch ends here, so every such layout binds to the inner
                    // view model and not to the FlatListCellViewModel wrapper.
                    view.DataContext = cellViewModel.ViewModel;
                    return view;
                }

                // Items that are not FlatListCellViewModel get the header layout with the item
                // itself as context.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
            }

            /// <summary>
            /// The row's view model comes from the focused field's tag, and the view id picks which
            /// Change method gets the text. For example, if the price field holds "12.50",
            /// ChangePrice("12.50", true) is called. Nothing happens if no field has had focus or
            /// the tag is missing.
            /// </summary>
            public void ProcessUserInput(bool isUpdateUI = true)
            {
                if (currentEditText != null)
                {
                    if (currentEditText.Tag is EditTextTag editTextTag)
                    {
                        var viewModel = editTextTag.QuoteLinePricingPriceBreakItemViewModel;
                        if (viewModel != null)
                        {
                            if (currentEditText?.Id == Resource.Id.startQtyEditText)
                            {
                                viewModel.ChangeStartQty(currentEditText.Text, isUpdateUI);
                            }
                            else if (currentEditText?.Id == Resource.Id.endQtyEditText)
                            {
                                viewModel.ChangeEndQty(currentEditText.Text, isUpdateUI);
                            }
                            else if (currentEditText?.Id == Resource.Id.priceEditText)
                            {
                                viewModel.ChangePrice(currentEditText.Text, isUpdateUI);
                            }
                        }
                    }
                }
            }

            public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
            {
                // Only Done from the tracked field is handled. Returning false for any other
                // action leaves it to the default IME behaviour.
                if (actionId == ImeAction.Done && v == this.currentEditText)
                {
                    ProcessUserInput();
                    fragment.DismissKeyboard();
                    return true;
                }

                return false;
            }

            void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
            {
                // Losing focus changes nothing, so moving between fields only switches which field
                // is tracked. Earlier text is saved only by a Done press or the keyboard touch
                // view being removed.
                if (hasFocus)
                {
                    currentEditText = v as EditText;
                }
            }

            /// <summary>
            /// A view's Tag must be a Java object, so this wrapper holds the managed view model for
            /// the Java side.
            /// </summary>
            private class EditTextTag : Java.Lang.Object
            {
                public QuoteLinePricingPriceBreakItemViewModel QuoteLinePricingPriceBreakItemViewModel;

                public EditTextTag(QuoteLinePricingPriceBreakItemViewModel viewModel)
                {
                    QuoteLinePricingPriceBreakItemViewModel = viewModel;
                }
            }
        }
    }
}
