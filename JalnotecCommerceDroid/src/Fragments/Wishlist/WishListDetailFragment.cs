/*
 * Shows the lines of one wish list and lets the user edit each line's quantity, swipe a line to
 * delete it or add it to the cart, and tap a line to select it. Once the fragment's view exists,
 * it attaches a nested adapter and a scroll handler to the list. The adapter binds product lines
 * with one layout and any other item with a kit-component layout, and it stores each product row's
 * position on the row and subscribes that row's handlers. It also listens to each quantity field's
 * focus and editor events and remembers the focused field. That field's text goes to its line's
 * ChangeQuantityCommand when the user presses Done or when the fragment's keyboard-dismiss hook
 * runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Java.Lang;
using MvvmCross.Binding;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using String = System.String;

namespace Jalnotec.Commerce.Droid.Fragments.Wishlist
{
    /// <summary>
    /// Shown in the content_frame container of the activity that hosts MainViewModel; unlike the
    /// collection screen, this does not set AddToBackStack.
    /// </summary>
    [MvxFragmentPresentation(typeof(Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame)]
    [Register("jalnotec.commerce.droid.fragments.WishListDetailFragment")]
    public class WishListDetailFragment : BaseFragment<WishListDetailViewModel>
    {
        #region private classes
        /// <summary>
        /// Besides binding rows, the adapter itself acts as the focus listener and the
        /// editor-action listener for every quantity field it binds.
        /// </summary>
        private class WishListLinesAdapter : MvxAdapter, View.IOnFocusChangeListener, Android.Widget.TextView.IOnEditorActionListener
        {
            /// <summary>
            /// View.Tag needs a Java object, so the line view model travels in this
            /// Java.Lang.Object subclass.
            /// </summary>
            private class QuantityTextTag : Java.Lang.Object
            {
                public WishListLineViewModel wishListLineViewModel;
                public QuantityTextTag(WishListLineViewModel wishListLineViewModel) : base()
                {
                    this.wishListLineViewModel = wishListLineViewModel;
                }
            }

            /// <summary>
            /// The one row whose swipe action is currently revealed, or null when none is open.
            /// </summary>
            private SwipeToClickListItemView currentActionItem;
            public WishListDetailViewModel viewModel;
            private readonly SwipeToListView listView;
            private readonly WishListDetailFragment hostingFragment;
            /// <summary>
            /// The quantity field that has focus, or null; ProcessUserInput reads only this field.
            /// </summary>
            private EditText currentEditText = null;

            public WishListLinesAdapter(Context context, SwipeToListView listView, WishListDetailFragment hostingFragment,
                                        WishListDetailViewModel viewModel, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.listView = listView;
                this.hostingFragment = hostingFragment;
                this.viewModel = viewModel;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // The item's type picks the template, and templateId is ignored. A
                // WishListLineViewModel gets item_wishlist_product with handlers; any other item
                // gets item_kit_component and no handlers.
                if (dataContext is WishListLineViewModel wishlistLine)
                {
                    var itemView = (WishListProductItemView)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.item_wishlist_product);
                    // the product details are passed along with the vm and are used in the custom view
                    itemView.DataContext = wishlistLine;


                    // The position goes into Tag so the handlers can fetch the line later. Each
                    // handler is removed before it is added, so a recycled row never holds one
                    // twice.
                    var dataSourceIndex = ItemsSource.GetPosition(dataContext);
                    itemView.Tag = new Integer(dataSourceIndex);
                    itemView.OnItemClick -= ItemClick;
                    itemView.OnItemClick += ItemClick;

                    itemView.OnActionStateChange -= ItemActionStateChanged;
                    itemView.OnActionStateChange += ItemActionStateChanged;

                    itemView.OnDeleteActionClickEvent -= OnDeleteActionClick;
                    itemView.OnDeleteActionClickEvent += OnDeleteActionClick;

                    itemView.OnAddToCartActionClickEvent -= OnAddToCartClick;
                    itemView.OnAddToCartActionClickEvent += OnAddToCartClick;

                    EditText quantityEditText = itemView.FindViewById<EditText>(Resource.Id.text_quantity);
                    // The tag is replaced on every bind, so a recycled field always writes to the
                    // line it now shows.
                    quantityEditText.Tag = new QuantityTextTag(wishlistLine);
                    // A null listener marks a field that has not been wired yet. Recycled fields
                    // already point at this adapter, so each field gets both listeners only once.
                    if (quantityEditText.OnFocusChangeListener == null)
                    {
                        quantityEditText.OnFocusChangeListener = this;
                        quantityEditText.SetOnEditorActionListener(this);
                    }
                    return itemView;
                }
                else
                {
                    return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.item_kit_component);
                }
            }

            /// <summary>
            /// The fragment calls this on scroll; it closes any open swipe action and forgets it.
            /// </summary>
            public void ListScroll()
            {
                currentActionItem?.EndAction();
                currentActionItem = null;
            }

            /// <summary>
            /// When the source is cleared, rows on screen that are WishListItemView instances have
            /// their handlers removed before the base refreshes the list.
            /// </summary>
            public override void NotifyDataSetChanged()
            {
                if (ItemsSource == null)
                {
                    for (var i = 0; i < listView.ChildCount; i++)
                    {
                        if (listView.GetChildAt(i) is WishListItemView itemView)
                        {
                            itemView.OnItemClick -= ItemClick;
                            itemView.OnActionStateChange -= ItemActionStateChanged;
                            itemView.OnDeleteActionClickEvent -= OnDeleteActionClick;
                            itemView.OnAddToCartActionClickEvent -= OnAddToCartClick;
                        }
                    }
                }

                base.NotifyDataSetChanged();
            }

            /// <summary>
            /// If the activity or the input manager is null, nothing happens; the fragment's view
            /// supplies the window token.
            /// </summary>
            private void HideKeyboard()
            {
                InputMethodManager inputManager = (InputMethodManager)hostingFragment.Activity?.GetSystemService(Context.InputMethodService);
                inputManager?.HideSoftInputFromWindow(hostingFragment.View.WindowToken, 0);
            }

            /// <summary>
            /// Sends the focused field's raw text to its line's ChangeQuantityCommand without
            /// parsing it. With no focused quantity field, nothing is sent. The cast expects a
            /// QuantityTextTag, which GetBindableView sets on every quantity field.
            /// </summary>
            public void ProcessUserInput()
            {
                if (currentEditText != null)
                {
                    EditText editText = currentEditText;
                    QuantityTextTag tag = (QuantityTextTag)editText.Tag;
                    WishListLineViewModel lineViewModel = tag.wishListLineViewModel;
                    if (lineViewModel != null)
                    {
                        lineViewModel.ChangeQuantityCommand.Execute(editText.Text);
                    }
                }
            }

            /// <summary>
            /// Only Done on the tracked field commits the quantity and then hides the keyboard;
            /// returning true consumes the action. Any other action, or an action from another
            /// field, returns false so Android handles it as usual.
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
            /// A quantity field that gains focus becomes current, and a field with any other id
            /// that gains focus clears it. Losing focus clears the field only when it is the
            /// tracked one, so the order of the two events does not matter. For example, when focus
            /// moves from field A to field B, B's gain sets B, and A's loss leaves B because A is
            /// no longer tracked.
            /// </summary>
            void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
            {
                bool isQuantityField = (v.Id == Resource.Id.text_quantity);
                if (hasFocus)
                {
                    if (isQuantityField)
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
                    if ((currentEditText != null) && (currentEditText == v))
                    {
                        currentEditText = null;
                    }
                }
            }

            /// <summary>
            /// Tracks at most one open row. ActionRevealed remembers the sender; ActionClicked and
            /// ActionRevealPossible close the remembered row and forget it; ActionHidden only
            /// forgets it. Any other state changes nothing.
            /// </summary>
            private void ItemActionStateChanged(object sender, SwipeToClickListItemView.ActionState state)
            {
                var item = sender as SwipeToClickListItemView;
                switch (state)
                {
                    case SwipeToClickListItemView.ActionState.ActionRevealed:
                        if (item != null)
                        {
                            currentActionItem = item;
                        }

                        break;
                    case SwipeToClickListItemView.ActionState.ActionClicked:
                        currentActionItem?.EndAction();
                        currentActionItem = null;
                        break;
                    case SwipeToClickListItemView.ActionState.ActionHidden:
                        currentActionItem = null;
                        break;
                    case SwipeToClickListItemView.ActionState.ActionRevealPossible:
                        currentActionItem?.EndAction();
                        currentActionItem = null;
                        break;
                }
            }

            /// <summary>
            /// A tap while a swipe action is open only closes that action; otherwise the line at
            /// the stored position goes to SelectWishListLineCommand.
            /// </summary>
            private void ItemClick(object sender, EventArgs args)
            {
                if (currentActionItem != null)
                {
                    currentActionItem.EndAction();
                    currentActionItem = null;
                    return;
                }

                var itemView = sender as WishListProductItemView;

                if (itemView != null)
                {
                    var dataSourceIndex = (int)itemView.Tag;
                    var wishlistLine = ItemsSource.ElementAt(dataSourceIndex) as WishListLineViewModel;

                    viewModel.SelectWishListLineCommand.Execute(wishlistLine);
                }
            }

            private void OnDeleteActionClick(object sender, EventArgs args)
            {
                var itemView = sender as WishListProductItemView;

                if (itemView != null)
                {
                    var dataSourceIndex = (int)itemView.Tag;
                    var wishListLine = ItemsSource.ElementAt(dataSourceIndex) as WishListLineViewModel;

                    viewModel.DeleteWishListLineCommand.Execute(wishListLine);
                }
            }

            /// <summary>
            /// Closes any open swipe action, then still runs AddWishListLineToCartCommand for this
            /// row's line.
            /// </summary>
            private void OnAddToCartClick(object sender, EventArgs args)
            {
                if (currentActionItem != null)
                {
                    currentActionItem.EndAction();
                    currentActionItem = null;
                }

                var itemView = sender as WishListProductItemView;
                if (itemView != null)
                {
                    var dataSourceIndex = (int)itemView.Tag;
                    var wishListLine = ItemsSource.ElementAt(dataSourceIndex) as WishListLineViewModel;

                    viewModel.AddWishListLineToCartCommand.Execute(wishListLine);
                }
            }

        }
        #endregion

        protected override ImageButton OverflowMenuButton => (ImageButton)Activity?.FindViewById(Resource.Id.overflowMenu);

        protected override int FragmentId => Resource.Layout.fragment_wishlist_detail;

        protected override bool HasBackButton => false;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SwipeToListView listView = view.FindViewById<SwipeToListView>(Resource.Id.list_wishlistLines);
            if (listView == null) return;

            listView.ScrollStateChanged += ListViewOnScrollStateChanged;

            // The adapter gets this fragment so it can reach the activity's input manager and the
            // fragment's view when it hides the keyboard.
            var adapter = new WishListLinesAdapter(Activity, listView, this, ViewModel, (IMvxAndroidBindingContext) BindingContext);
            listView.Adapter = adapter;
            
        }

        public override void OnResume()
        {
            base.OnResume();

            // The removal in OnStop balances this.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop()
        {
            // The keyboard is dismissed and the listener removed before base.OnStop runs, while
            // the fragment's view still exists.
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        /// <summary>
        /// After the base behaviour runs, any quantity being edited is pushed to its line, so text
        /// typed without pressing Done still takes effect. The cast expects the list's adapter to
        /// be the WishListLinesAdapter set in OnViewCreated.
        /// </summary>
        protected override void DismissKeyboardAction()
        {
            base.DismissKeyboardAction();
            var listView = View.FindViewById<MvxListView>(Resource.Id.list_wishlistLines);
            WishListLinesAdapter listViewAdapter = (WishListLinesAdapter)listView.Adapter;
            listViewAdapter.ProcessUserInput();
        }

        /// <summary>
        /// On every scroll-state change, this closes any open swipe action, then hands the bottom
        /// visible line to WishListLineAppearingCommand when its position lies inside ModelList.
        /// With 5 lines and LastVisiblePosition 4, ModelList[4] is passed; -1, as for an empty
        /// list, runs nothing.
        /// </summary>
        private async void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            var listView = View.FindViewById<MvxListView>(Resource.Id.list_wishlistLines);
            (listView.Adapter as WishListLinesAdapter)?.ListScroll();

            int lastVisiblePosition = listView.LastVisiblePosition;
            if (lastVisiblePosition >= 0 && lastVisiblePosition < ViewModel.ModelList.Count)
            {
                await ViewModel.WishListLineAppearingCommand.ExecuteAsync(ViewModel.ModelList[lastVisiblePosition]);
            }
        }
    }
}
