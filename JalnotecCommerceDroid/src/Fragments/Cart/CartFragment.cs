/*
 * Shows the cart as a sectioned list in a bottom-navigation tab. The view model's Sections pass
 * through a "ListViewGroup" converter into a private adapter, which picks a layout for each row
 * type. The adapter turns swipe and tap gestures on cart-line rows into two events, and the
 * fragment forwards these to the view model's delete and select commands. Quantity edits are
 * tracked through focus: the adapter remembers the focused quantity field. On the keyboard's Done
 * action, or whenever the fragment dismisses the keyboard, it sends that field's text to the
 * line's InitiateChangeInQuantity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace  Jalnotec.Commerce.Droid.Fragments.Cart
{
    [BottomNavigationFragmentPresentation(ActivityHostViewModelType = typeof(MainViewModel), FragmentContentId = Resource.Id.content_frame, TabActionId = Resource.Id.NavigationCart)]
    [Register("jalnotec.commerce.droid.fragments.CartFragment")]
    public class CartFragment : BaseFragment<CartViewModel>
    {
        
        /// <summary>
        /// Looked up from the current view on every access, so it is null before the view exists
        /// and after it is destroyed.
        /// </summary>
        protected override ImageButton OverflowMenuButton => View?.FindViewById<ImageButton>(Resource.Id.toolbarOverFlowButton);

        /// <summary>
        /// Replaced on each call to SetupCartLineListView; the fragment holds subscriptions to both
        /// of its events and must drop them before replacing it or when the view goes away.
        /// </summary>
        private CartLinesAdapter cartLinesAdapter;
       
        protected override int FragmentId => Resource.Layout.fragment_cart;

        protected override bool HasBackButton => false;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            // Both setup steps search the inflated view, so they can only run from here on.
            SetupCartLineListView();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Added on every resume and removed in OnStop, so the listener is attached only while
            // the fragment is visible.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnDestroyView()
        {
            // Prevent leaking events
            if (cartLinesAdapter is not null)
            {
                cartLinesAdapter.OnItemDeletedEvent -= CartLinesAdapterOnItemDeletedEventAsync;
                cartLinesAdapter.OnItemClickEvent -= CartLinesAdapterOnItemClickEvent;
            }

            base.OnDestroyView();
        }

        public override void OnStop()
        {
            // Dismiss keyboard when user swap fragments (e.g. cart to checkout, if any of the `EditText` OnFocus are set)
            DismissKeyboard();

            // The keyboard is dismissed before the listener is removed and before the base stop
            // logic runs.
            RemoveGlobalLayoutListenerFromRootView();

            base.OnStop();
        }

        protected override void DismissKeyboardAction()
        {
            base.DismissKeyboardAction();
            // Sends whatever quantity is in the focused field to its cart line, so a typed value
            // is applied even if the user never presses Done. This relies on SetupCartLineListView
            // having already created the adapter.
            cartLinesAdapter.ProcessUserInput();
        }

        private void SetupToolbar()
        {
            // The toolbar may be missing; styling is then skipped, but the title binding below is
            // still created with a null target.
            var toolbar = View?.FindViewById<DefaultToolbar>(Jalnotec.Commerce.Droid.Resource.Id.defaultToolbar);

            if (toolbar is not null)
            {
                toolbar.HasBackButton = HasBackButton;
                toolbar.HasListOptions = false;
                toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                toolbar.SetBackgroundColor(Color.White);
                toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }

            var contextSet = this.CreateBindingSet<CartFragment, CartViewModel>();
            // Binds by property name, so the view model's Title is pushed into the toolbar's
            // TitleText.
            contextSet.Bind(toolbar).For(nameof(DefaultToolbar.TitleText)).To(vm => vm.Title);
            contextSet.Apply();
        }

        protected void SetupCartLineListView()
        {
            // Prevent leaking events for scenario when user changes cart languages
            if (cartLinesAdapter is not null)
            {
                cartLinesAdapter.OnItemDeletedEvent -= CartLinesAdapterOnItemDeletedEventAsync;
                cartLinesAdapter.OnItemClickEvent -= CartLinesAdapterOnItemClickEvent;
            }

            // The list must be a SwipeToListView, because the adapter constructor below casts it
            // to that type.
            var cartLineListView = View?.FindViewById<MvxListView>(Resource.Id.itemList);

            // Setup list view
            cartLinesAdapter = new CartLinesAdapter(Activity, (SwipeToListView)cartLineListView, this, (IMvxAndroidBindingContext)BindingContext);
            cartLinesAdapter.OnItemDeletedEvent += CartLinesAdapterOnItemDeletedEventAsync;
            cartLinesAdapter.OnItemClickEvent += CartLinesAdapterOnItemClickEvent;
            // The adapter is attached before the binding is applied, so the first ItemsSource push
            // already reaches the list.
            cartLineListView.Adapter = cartLinesAdapter;

            // Setup binding
            var contextSet = this.CreateBindingSet<CartFragment, CartViewModel>();
            // Sections go through the "ListViewGroup" converter. The adapter only gives dedicated
            // layouts to FlatListCellViewModel items; anything else gets cell_unknown.
            contextSet.Bind(cartLinesAdapter)
                .For(o => o.ItemsSource)
                .To(vm => vm.Sections).WithConversion("ListViewGroup", null);
            contextSet.Apply();
        }

        protected override void OnDataLoaded()
        {
            base.OnDataLoaded();
            RemoveKeyboardTouchViewIfNeeded();
        }

        private void CartLinesAdapterOnItemDeletedEventAsync(object sender, CartLineViewModel e)
        {
            // ExecuteAsync is not awaited, so the handler returns while the delete may still be
            // running.
            ViewModel?.DeleteCartLineCommand?.ExecuteAsync(e);
        }

        private void CartLinesAdapterOnItemClickEvent(object sender, CartLineViewModel e)
        {
            ViewModel?.SelectCartLineCommand?.Execute(e);
        }

        /// <summary>
        /// Chooses a layout per flat row. It raises delete and click events from swipe rows and
        /// tracks the quantity EditText through focus and editor-action callbacks, keeping one
        /// listener instance shared by all rows.
        /// </summary>
        private sealed class CartLinesAdapter : MvxAdapter, Android.Views.View.IOnFocusChangeListener, TextView.IOnEditorActionListener
        {
            public event EventHandler<CartLineViewModel> OnItemClickEvent;
            public event EventHandler<CartLineViewModel> OnItemDeletedEvent;

            private readonly SwipeToListView listView;
            private readonly CartFragment hostingFragment;

            /// <summary>
            /// Set when a quantity field gains focus and cleared when it loses focus or another
            /// view gains it; ProcessUserInput reads it.
            /// </summary>
            private EditText currentEditText = null;
            /// <summary>
            /// Cached single instance for the shipping-options row, reused instead of any
            /// convertView; it is rebuilt only when null or when its DataContext is null.
            /// </summary>
            private MvxFrameControl radioOptionsItemView;
            /// <summary>
            /// Cached single instance for the footer row, managed the same way as
            /// radioOptionsItemView.
            /// </summary>
            private MvxFrameControl footerButtonsView;
            /// <summary>
            /// Wraps the cart line in a Java object so it can be stored in View.Tag.
            /// </summary>
            private class QuantityTextTag : Java.Lang.Object
            {
                public CartLineViewModel cartLine;
                public QuantityTextTag(CartLineViewModel cartLine)
                {
                    this.cartLine = cartLine;
                }
            }

            public CartLinesAdapter(Android.Content.Context context, SwipeToListView listView, CartFragment hostingFragment, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.listView = listView;
                this.hostingFragment = hostingFragment;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // This hides the keyboard in the case that a cart line has been deleted from the list and
                // the item recycling has left the focus on an invalid view.
                var currentFocusedView = ((Activity)Context)?.CurrentFocus;
                currentFocusedView?.ClearFocus();
                if (dataContext is FlatListCellViewModel flatListCellViewModel)
                {
                    MvxFrameControl itemView = null;
                    // An empty GroupTitle marks a content row; a non-empty one marks a section
                    // header handled in the else branch.
                    if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
                    {
                        if (flatListCellViewModel.ViewModel is PickUpLocationViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_checkout_shipping_method);
                        }
                        else if (flatListCellViewModel.ViewModel is RadioOptionsCellViewModel)
                        {
                            if (radioOptionsItemView == null || radioOptionsItemView.DataContext == null)
                            {
                                // Inflated with a null convertView so a recycled row is never
                                // reused as the cached instance.
                                radioOptionsItemView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.cell_cart_shipping_options);
                                radioOptionsItemView.DataContext = dataContext;
                            }

                            itemView = radioOptionsItemView;
                        }
                        else if (flatListCellViewModel.ViewModel is DefaultErrorMessageCellViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel.ViewModel, parent, Resource.Layout.cell_cart_error_message);
                            // The error row binds to the inner view model, not the flat cell
                            // wrapper.
                            itemView.DataContext = flatListCellViewModel.ViewModel;
                        }
                        else if (flatListCellViewModel.ViewModel is CartViewHeaderViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel.ViewModel, parent, Resource.Layout.cell_cart_line_item_header);
                        }
                        else if (flatListCellViewModel.ViewModel is CartViewFooterViewModel)
                        {
                            if (footerButtonsView == null || footerButtonsView.DataContext == null)
                            {
                                footerButtonsView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel.ViewModel, parent, Resource.Layout.cell_cart_line_item_footer);
                                footerButtonsView.DataContext = dataContext;
                            }

                            itemView = footerButtonsView;
                        }
                        else if (flatListCellViewModel.ViewModel is CartLineViewModel cartLine)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel.ViewModel, parent, Resource.Layout.cell_layout_cart_line_swipe);
                            itemView.DataContext = cartLine;

                            var swipeToListItemView = (SwipeToListItemView)itemView;
                            // Clears any swipe offset left over from the row this view was
                            // recycled from.
                            swipeToListItemView.ResetView();
                            // Removing before adding keeps exactly one handler per event, even
                            // when a recycled view passes through here many times.
                            swipeToListItemView.OnSwipeActionCompleted -= SwipeActionCompleted;
                            swipeToListItemView.OnSwipeActionCompleted += SwipeActionCompleted;
                            swipeToListItemView.OnClickCompleted -= ClickActionCompleted;
                            swipeToListItemView.OnClickCompleted += ClickActionCompleted;

                            // Quantity fields are found by the shippingMethodRadioButtonGroup id;
                            // OnFocusChange uses the same id to recognise them.
                            var cartLineQuantityTextView = swipeToListItemView.FindViewById<EditText>(Resource.Id.shippingMethodRadioButtonGroup);

                            // Tag given to quantity `textView` for scenario with AJax quantity update, it redraws the textView every keystroke
                            // which causes `ChangeInQuantity` to get invoked multiple times with the same user input
                            cartLineQuantityTextView.Tag = new QuantityTextTag(cartLine);

                            // Listeners are attached only once per EditText; later binds of a
                            // recycled field only change its tag.
                            if (cartLineQuantityTextView.OnFocusChangeListener is null)
                            {
                                cartLineQuantityTextView.OnFocusChangeListener = this;
                                cartLineQuantityTextView.SetOnEditorActionListener(this);
                            }
                        }

                        if (flatListCellViewModel.ViewModel is BaseCellViewModel viewModel)
                        {
                            // ContentDescription carries the row view model's TestLabel.
                            itemView.ContentDescription = viewModel.TestLabel;
                        }
                    }
                    else
                    {
                        // Group header row: its subview gets an 8 dp bottom margin, converted to
                        // pixels for this context. The cast requires the subview to sit inside a
                        // LinearLayout.
                        itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_group_header);
                        var groupHeaderSubview = itemView.FindViewById(Resource.Id.headerSubView);


                        var layoutParams = (LinearLayout.LayoutParams)groupHeaderSubview.LayoutParameters;
                        layoutParams.SetMargins(0, 0, 0, Utilities.MeasurementConverter.ConvertDpToPixels(Context, 8));
                        groupHeaderSubview.LayoutParameters = layoutParams;
                    }
                    return itemView;
                }

                // Items that are not flat cells get the unknown-cell layout.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.cell_unknown);
            }

            /// <summary>
            /// Turns a completed swipe into OnItemDeletedEvent, passing the cart line bound to the
            /// swiped row; rows bound to anything else raise nothing.
            /// </summary>
            private void SwipeActionCompleted(object sender, EventArgs args)
            {
                if (sender is SwipeToListItemView swipeToListItemView)
                {
                    if (swipeToListItemView.DataContext is CartLineViewModel cartLine)
                    {
                        OnItemDeletedEvent?.Invoke(this, cartLine);
                    }
                }
            }

            /// <summary>
            /// Turns a completed tap into OnItemClickEvent for the row's cart line.
            /// </summary>
            private void ClickActionCompleted(object sender, EventArgs args)
            {
                if (sender is SwipeToListItemView swipeToListItemView)
                {
                    if (swipeToListItemView.DataContext is CartLineViewModel cartLine)
                    {
                        OnItemClickEvent?.Invoke(this, cartLine);
                    }
                }
            }

            private void HideKeyboard()
            {
                (hostingFragment.Activity.GetSystemService(Context.InputMethodService) as InputMethodManager)
                    ?.HideSoftInputFromWindow(hostingFragment.View.WindowToken, HideSoftInputFlags.None);
            }

            /// <summary>
            /// Does nothing when no quantity field has focus or the field carries no
            /// QuantityTextTag. Otherwise it passes the raw text, without parsing, to the tagged
            /// line.
            /// </summary>
            public void ProcessUserInput()
            {
                if (currentEditText is null)
                {
                    return;
                }

                var quantityTextTag = currentEditText.Tag as QuantityTextTag;
                if (quantityTextTag is null)
                {
                    return;
                }

                var cartLineViewModel = quantityTextTag.cartLine;

                // Update cart line's quantity when the user finishes entering a quantity in cell
                cartLineViewModel?.InitiateChangeInQuantity(currentEditText.Text);
            }

            /// <summary>
            /// Only Done from the tracked field is consumed: the quantity is applied, the keyboard
            /// hidden and true returned. Other actions return false so default handling continues.
            /// </summary>
            public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
            {
                if ((actionId == ImeAction.Done) && (v == currentEditText))
                {
                    ProcessUserInput();
                    HideKeyboard();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Example: focus moves from quantity field A to field B. B gaining focus sets
            /// currentEditText to B. If A's lose-focus call comes after that, the equality check
            /// leaves B in place. Focus on any non-quantity view clears the tracked field.
            /// </summary>
            void Android.Views.View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
            {
                var isQuantityEntry = v.Id == Resource.Id.shippingMethodRadioButtonGroup;

                if (hasFocus)
                {
                    if (isQuantityEntry)
                        currentEditText = v as EditText;
                    else
                        currentEditText = null;
                }
                else
                {
                    if (currentEditText is not null && currentEditText == v)
                    {
                        currentEditText = null;
                    }
                }
            }
        }
    }
}
