/*
 * Shows a quote request as a sectioned list bound to QuoteRequestViewModel.Sections through a
 * nested adapter that picks a row layout from each cell's view model type. The toolbar title, the
 * overflow button's visibility and its command come from view model bindings, and the button
 * passes itself as the command parameter. Swiping a cart line raises an adapter event that the
 * activity routes to DeleteItemCommand, and pressing Done in a quantity field sends the typed text
 * to that line. Tapping a catalog type row runs its link action. A global layout listener is
 * attached on resume and removed on pause.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using Jalnotec.Commerce.Core;
    using Jalnotec.Commerce.Core.ViewModels;
    using Jalnotec.Commerce.Core.ViewModels.Cart;
    using Jalnotec.Commerce.Core.ViewModels.Quote;
    using Jalnotec.Commerce.Core.ViewModels.Selection;
    using Jalnotec.Commerce.Droid.Helpers;
    using Jalnotec.Commerce.Droid.Utilities;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Commands;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.Views;
    using MvvmCross.Plugin.Color.Platforms.Android;

    [Activity(Label = "QuoteActivity", MainLauncher = false, Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize, NoHistory = false, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop)]
    public class QuoteActivity : BaseActivity<QuoteRequestViewModel>, AdapterView.IOnItemClickListener
    {
        private QuoteRequestAdapter quoteRequestAdapter;
        private MvxCommand<object> overflowMenuCommand;

        /// <summary>
        /// Always true; handed to the toolbar in SetupToolbar.
        /// </summary>
        protected bool HasBackButton
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Looked up on every access, so it is null when the layout has no such button.
        /// </summary>
        protected virtual ImageButton OverflowMenuButton
        {
            get
            {
                return this.FindViewById<ImageButton>(Resource.Id.overflow_menu_button);
            }
        }

        /// <summary>
        /// Bound from the view model. Removing before adding keeps a single handler across repeated
        /// true values; false hides the button but leaves the handler attached.
        /// </summary>
        public bool HasOverflowMenu
        {
            set
            {
                if (this.OverflowMenuButton != null)
                {
                    this.OverflowMenuButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;

                    if (value)
                    {
                        this.OverflowMenuButton.Click -= this.OverflowMenuHandler;
                        this.OverflowMenuButton.Click += this.OverflowMenuHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Set-only target for the binding; the handler reads the stored command on each click.
        /// </summary>
        public MvxCommand<object> OverflowMenuCommand
        {
            set
            {
                this.overflowMenuCommand = value;
            }
        }

        private void OverflowMenuHandler(object sender, EventArgs args)
        {
            // Does nothing until the binding has supplied a command.
            this.overflowMenuCommand?.Execute(this.OverflowMenuButton);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.quote_request);

            this.SetupToolbar();
            this.SetupListView();
        }

        protected override void Dispose(bool disposing)
        {
            if (this.OverflowMenuButton != null)
            {
                // Detaches the click handler that HasOverflowMenu may have added before base
                // disposal.
                this.OverflowMenuButton.Click -= this.OverflowMenuHandler;
            }

            base.Dispose(disposing);
        }

        private void SetupToolbar()
        {
            var toolbar = FindViewById<DefaultToolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                toolbar.HasBackButton = this.HasBackButton;
                toolbar.HasListOptions = false;
                toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                toolbar.SetBackgroundColor(global::Android.Graphics.Color.White);
                toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }

            var set = this.CreateBindingSet<QuoteActivity, QuoteRequestViewModel>();
            // The title is bound by the property name "TitleText" on the toolbar.
            set.Bind(toolbar).For("TitleText").To(vm => vm.Title);
            set.Bind(this).For("OverflowMenuCommand").To(vm => vm.OverflowMenuCommand);
            set.Bind(this).For("HasOverflowMenu").To(vm => vm.HasOverflowMenu);
            set.Apply();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Paired with the removal in OnPause, so the listener added on one resume is removed
            // before the next resume adds another.
            this.AddGlobalLayoutListenerToRootView();
        }

        protected override void OnPause()
        {
            this.RemoveGlobalLayoutListenerFromRootView();
            base.OnPause();
        }

        protected void SetupListView()
        {
            // If this runs again, the handler is detached from the old adapter before it is
            // replaced, so old adapters no longer feed deletions to the view model.
            if (this.quoteRequestAdapter != null)
            {
                this.quoteRequestAdapter.OnItemDeletedEvent -= this.CartLinesAdapterOnItemDeletedEventAsync;
            }

            var listView = FindViewById<MvxListView>(Resource.Id.quote_list_view);
            this.quoteRequestAdapter = new QuoteRequestAdapter(this, (IMvxAndroidBindingContext)this.BindingContext);
            this.quoteRequestAdapter.OnItemDeletedEvent += this.CartLinesAdapterOnItemDeletedEventAsync;
            listView.Adapter = this.quoteRequestAdapter;
            listView.OnItemClickListener = this;

            var set = this.CreateBindingSet<QuoteActivity, QuoteRequestViewModel>();
            // Sections are converted with the "ListViewGroup" converter before they reach the
            // adapter, which expects FlatListCellViewModel items and shows any other item as an
            // empty cell.
            set.Bind(this.quoteRequestAdapter).For(adapter => adapter.ItemsSource).To(vm => vm.Sections).WithConversion("ListViewGroup", null);
            set.Apply();
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // Only rows built as MvxFrameControl respond; only catalog type cells run an action,
            // but the keyboard is dismissed for every such row.
            var frameControl = view as MvxFrameControl;
            if (frameControl == null)
            {
                return;
            }

            if (frameControl.DataContext is FlatListCellViewModel flatListCell
                && flatListCell.ViewModel is OptionalCatalogTypeViewModel catalogType)
            {
                catalogType.ActionLink?.Execute(catalogType);
            }

            this.DismissKeyboard();
        }

        public void EnterChildFullScreen()
        {
            this.ViewModel.QuoteState = QuoteRequestViewModel.QuoteStateEnum.SelectUser;
        }

        /// <summary>
        /// The returned task is not awaited, so this handler returns before the deletion finishes.
        /// </summary>
        private void CartLinesAdapterOnItemDeletedEventAsync(object sender, CartLineViewModel e)
        {
            this.ViewModel?.DeleteItemCommand?.ExecuteAsync(e);
        }

        /// <summary>
        /// Builds each list row from its FlatListCellViewModel and tracks which quantity field has
        /// focus, so an editor Done action can be applied to the right cart line.
        /// </summary>
        private class QuoteRequestAdapter : MvxAdapter, View.IOnFocusChangeListener, TextView.IOnEditorActionListener
        {
            /// <summary>
            /// Set and cleared only by OnFocusChange; ProcessUserInput reads it.
            /// </summary>
            private EditText currentEditText;
            /// <summary>
            /// One view shared by every radio options cell instead of a recycled row.
            /// </summary>
            private MvxFrameControl radioOptionsItemView;

            public event EventHandler<CartLineViewModel> OnItemDeletedEvent;

            public QuoteRequestAdapter(Context context, IMvxAndroidBindingContext bindingContext)
                : base(context, bindingContext)
            {
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // Clearing focus first fires a focus loss on any focused field, which clears
                // currentEditText when that field is the tracked quantity box.
                var currentFocus = (this.Context as Activity)?.CurrentFocus;
                if (currentFocus != null)
                {
                    currentFocus.ClearFocus();
                }

                if (dataContext is FlatListCellViewModel flatListCell)
                {
                    MvxFrameControl itemView = null;

                    // Cells with a group title become section headers; the rest are chosen by view
                    // model type.
                    if (string.IsNullOrEmpty(flatListCell.GroupTitle))
                    {
                        if (flatListCell.ViewModel is DefaultTextViewCellViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCell, parent, Resource.Layout.cell_default_textview);
                        }
                        else if (flatListCell.ViewModel is OptionalCatalogTypeViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCell, parent, Resource.Layout.cell_catalog_type);
                            itemView.DataContext = flatListCell;
                        }
                        else if (flatListCell.ViewModel is DefaultTextCellViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCell, parent, Resource.Layout.cell_default_text);
                        }
                        else if (flatListCell.ViewModel is RadioOptionsCellViewModel)
                        {
                            // The cached view is built once, with no recycled view, and reused
                            // while its DataContext stays set, so convertView is ignored for this
                            // cell type.
                            if (this.radioOptionsItemView == null || this.radioOptionsItemView.DataContext == null)
                            {
                                this.radioOptionsItemView = (MvxFrameControl)base.GetBindableView(null, flatListCell, parent, Resource.Layout.radio_options_cell);
                                this.radioOptionsItemView.DataContext = dataContext;
                            }

                            itemView = this.radioOptionsItemView;
                        }
                        else if (flatListCell.ViewModel is DefaultErrorMessageCellViewModel)
                        {
                            // Error and cart line rows bind to the inner view model rather than to
                            // the cell wrapper.
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCell.ViewModel, parent, Resource.Layout.cell_error_message);
                            itemView.DataContext = flatListCell.ViewModel;
                        }
                        else if (flatListCell.ViewModel is CartLineViewModel cartLineViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCell.ViewModel, parent, Resource.Layout.quote_cart_line_item);
                            itemView.DataContext = cartLineViewModel;

                            var swipeView = itemView as SwipeToListItemView;
                            // A recycled row may come from a line left swiped open, so its swipe
                            // state is reset.
                            swipeView.ResetView();
                            // Removing before adding keeps one handler on a view that is handed
                            // back many times.
                            swipeView.OnSwipeActionCompleted -= this.SwipeActionCompleted;
                            swipeView.OnSwipeActionCompleted += this.SwipeActionCompleted;

                            var quantityText = swipeView.FindViewById<EditText>(Resource.Id.cart_line_quantity);
                            // The tag is replaced on every bind so that a recycled field points at
                            // its current line.
                            quantityText.Tag = new QuantityTextTag(cartLineViewModel);
                            // Listeners are attached only once per field; later binds find them
                            // already set.
                            if (quantityText.OnFocusChangeListener == null)
                            {
                                quantityText.OnFocusChangeListener = this;
                                quantityText.SetOnEditorActionListener(this);
                            }

                            // Only a newly made row is bound; a recycled row's binding follows its
                            // new line, and binding it again would run the action once more per tap.
                            if (itemView != convertView)
                            {
                                var actionButton = itemView.FindViewById<SvgImageButton>(Resource.Id.quote_line_action_button);
                                var set = itemView.CreateBindingSet<MvxFrameControl, CartLineViewModel>();
                                set.Bind(actionButton).For("Click").To(vm => vm.QuoteLineAction).CommandParameter(actionButton);
                                set.Apply();
                            }
                        }

                        if (flatListCell.ViewModel is BaseCellViewModel baseCell)
                        {
                            // Exposes the cell's TestLabel as the row's content description.
                            itemView.ContentDescription = baseCell.TestLabel;
                        }
                    }
                    else
                    {
                        itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCell, parent, Resource.Layout.cell_group_header);
                        var divider = itemView.FindViewById(Resource.Id.bottom_divider);
                        var layoutParams = (LinearLayout.LayoutParams)divider.LayoutParameters;
                        // Gives the header's bottom divider an 8 dp bottom margin, converted to
                        // pixels for this device.
                        layoutParams.SetMargins(0, 0, 0, MeasurementConverter.ConvertDpToPixels(this.Context, 8f));
                        divider.LayoutParameters = layoutParams;
                    }

                    return itemView;
                }

                // Any item that is not a FlatListCellViewModel is drawn as an empty cell.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.cell_empty);
            }

            private void SwipeActionCompleted(object sender, EventArgs args)
            {
                // Fires only when the swiped view's DataContext is a cart line, which the cart
                // line branch sets.
                if (sender is SwipeToListItemView swipeView && swipeView.DataContext is CartLineViewModel cartLineViewModel)
                {
                    this.OnItemDeletedEvent?.Invoke(this, cartLineViewModel);
                }
            }

            private void HideKeyboard()
            {
                // Hides the keyboard using the window token of the activity's focused view.
                var inputMethodManager = (InputMethodManager)this.Context.GetSystemService(global::Android.Content.Context.InputMethodService);
                if (this.Context is Activity activity)
                {
                    inputMethodManager?.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
                }
            }

            /// <summary>
            /// Sends the raw text to the line stored in the field's tag; nothing happens when no
            /// quantity field has focus.
            /// </summary>
            public void ProcessUserInput()
            {
                if (this.currentEditText != null
                    && this.currentEditText.Tag is QuantityTextTag quantityTag
                    && quantityTag.cartLineViewModel != null)
                {
                    quantityTag.cartLineViewModel.InitiateChangeInQuantity(this.currentEditText.Text);
                }
            }

            public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
            {
                // Only Done from the tracked field is consumed; every other action returns false
                // so the default handling runs.
                if (actionId == ImeAction.Done && v == this.currentEditText)
                {
                    this.ProcessUserInput();
                    this.HideKeyboard();
                    return true;
                }

                return false;
            }

            void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
            {
                // Gaining focus tracks a quantity field or clears tracking for any other view,
                // while losing focus clears it only for the tracked field. Example: moving from
                // field A to field B leaves B tracked whichever event comes first.
                var isQuantityText = v.Id == Resource.Id.cart_line_quantity;

                if (hasFocus)
                {
                    if (isQuantityText)
                    {
                        this.currentEditText = v as EditText;
                        return;
                    }

                    this.currentEditText = null;
                    return;
                }

                if (this.currentEditText != null && this.currentEditText == v)
                {
                    this.currentEditText = null;
                }
            }

            /// <summary>
            /// Wraps the line in a Java object because View.Tag only holds Java objects.
            /// </summary>
            private class QuantityTextTag : Java.Lang.Object
            {
                public CartLineViewModel cartLineViewModel;

                public QuantityTextTag(CartLineViewModel cartLineViewModel)
                {
                    this.cartLineViewModel = cartLineViewModel;
                }
            }
        }
    }
}
