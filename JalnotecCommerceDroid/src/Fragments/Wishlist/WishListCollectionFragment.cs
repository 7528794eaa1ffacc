/*
 * Shows a list of wish lists in a swipeable list view and sends each row's taps and swipe actions
 * to commands on the view model. Once the fragment's view exists, it finds the list, attaches a
 * nested adapter to it and listens for scroll-state changes. Each time a row is bound, the adapter
 * stores the row's source position on it and subscribes its handlers. The handlers later read that
 * position back to fetch the row's item view model. One shared field remembers the single row
 * whose swipe action is open, so a scroll, a tap or another swipe closes that row first.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Content;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Base;
using System;
using System.Linq;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Java.Lang;
using MvvmCross.Binding;
using MvvmCross.Binding.Extensions;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Visibility;
using String = System.String;

namespace Jalnotec.Commerce.Droid.Fragments.Wishlist
{
    /// <summary>
    /// MvvmCross places this fragment in the content_frame container of the activity that hosts
    /// MainViewModel, and AddToBackStack lets the back button return to the previous screen.
    /// </summary>
    [MvxFragmentPresentation(typeof(Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame, AddToBackStack = true)]
    [Register("jalnotec.commerce.droid.fragments.WishListCollectionFragment")]
    public class WishListCollectionFragment : BaseFragment<WishListCollectionViewModel>
    {
        /// <summary>
        /// Because of the null-conditional lookup, this is null while the fragment is not attached
        /// to an activity.
        /// </summary>
        protected override ImageButton OverflowMenuButton => (ImageButton)Activity?.FindViewById(Resource.Id.overflowMenu);

        /// <summary>
        /// Layout inflated for this fragment; it must contain list_wishlistCollection, or the list
        /// wiring in OnViewCreated never happens.
        /// </summary>
        protected override int FragmentId => Resource.Layout.fragment_wishlist_collection;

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

            SwipeToListView listView = view.FindViewById<SwipeToListView>(Resource.Id.list_wishlistCollection);
            // Without the list there is nothing to wire, so the fragment runs with no adapter and
            // no scroll handling.
            if (listView == null) return;

            // Scroll-state changes both close an open swipe action and report the last visible row
            // to the view model.
            listView.ScrollStateChanged += ListViewOnScrollStateChanged;

            // The adapter gets the fragment's binding context so row templates bind through it,
            // and gets the view model so row actions can reach its commands.
            var adapter = new WishListCollectionAdapter(Activity, listView, ViewModel, (IMvxAndroidBindingContext)BindingContext);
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
        /// Runs on every scroll-state change. It closes any open swipe action first, then hands the
        /// row at the bottom of the screen to WishListAppearingCommand. With 12 items and rows 8 to
        /// 11 on screen, LastVisiblePosition is 11 and ModelList[11] is passed. An empty list gives
        /// -1, so nothing runs, and a position past the end of ModelList is skipped too.
        /// </summary>
        private async void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            var listView = View.FindViewById<MvxListView>(Resource.Id.list_wishlistCollection);
            (listView.Adapter as WishListCollectionAdapter)?.ListScroll();

            int lastVisiblePosition = listView.LastVisiblePosition;
            if (lastVisiblePosition >= 0 && lastVisiblePosition < ViewModel.ModelList.Count)
            {
                await ViewModel.WishListAppearingCommand.ExecuteAsync(ViewModel.ModelList[lastVisiblePosition]);
            }
        }

        /// <summary>
        /// Binds the rows of the wish-list collection and turns their click and swipe-action events
        /// into view model commands.
        /// </summary>
        private class WishListCollectionAdapter : MvxAdapter
        {
            private readonly SwipeToListView listView;
            /// <summary>
            /// The one row whose swipe action is currently revealed, or null when none is open.
            /// </summary>
            private SwipeToClickListItemView currentActionItem;
            public WishListCollectionViewModel viewModel;

            public WishListCollectionAdapter(Context context, SwipeToListView listView, WishListCollectionViewModel viewModel, IMvxAndroidBindingContext bindingContext)
                : base(context, bindingContext)
            {
                this.listView = listView;
                this.viewModel = viewModel;
            }

            /// <summary>
            /// LINQ enumerates ItemsSource to count it on each call.
            /// </summary>
            public override int Count => ItemsSource.Count();

            /// <summary>
            /// Rows are recycled, so one view can be bound to many items over time. Each bind
            /// stores the item's position in Tag as a Java Integer. Each handler is removed before
            /// it is added, so a reused view holds every handler once, however often it is rebound;
            /// removing a handler that is not attached does nothing.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var itemView = (WishListItemView)base.GetBindableView(convertView, dataContext, parent, templateId);
                var dataSourceIndex = ItemsSource.GetPosition(dataContext);

                itemView.Tag = new Integer(dataSourceIndex);
                itemView.OnItemClick -= ItemClick;
                itemView.OnItemClick += ItemClick;

                itemView.OnActionStateChange -= ItemActionStateChanged;
                itemView.OnActionStateChange += ItemActionStateChanged;

                itemView.OnDeleteActionClickEvent -= OnDeleteActionClick;
                itemView.OnDeleteActionClickEvent += OnDeleteActionClick;

                itemView.OnLeaveActionClickEvent -= OnLeaveActionClick;
                itemView.OnLeaveActionClickEvent += OnLeaveActionClick;

                itemView.OnAddToCartActionClickEvent -= OnAddToCartClick;
                itemView.OnAddToCartActionClickEvent += OnAddToCartClick;

                return itemView;
            }

            /// <summary>
            /// When the source is cleared, the handlers are removed from every row now on screen
            /// before the base refreshes the list.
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
                            itemView.OnLeaveActionClickEvent -= OnLeaveActionClick;
                            itemView.OnAddToCartActionClickEvent -= OnAddToCartClick;
                        }
                    }
                }

                base.NotifyDataSetChanged();
            }

            /// <summary>
            /// The fragment calls this on scroll so that a swipe action does not stay open while
            /// rows move.
            /// </summary>
            public void ListScroll()
            {
                currentActionItem?.EndAction();
                currentActionItem = null;
            }

            /// <summary>
            /// Tracks at most one open row. ActionRevealed remembers the sender; ActionClicked and
            /// ActionRevealPossible close the remembered row and forget it; ActionHidden only
            /// forgets it, because that row is already closed. Any other state changes nothing.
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
            /// A tap while a swipe action is open only closes that action and selects nothing;
            /// otherwise the item at the tapped row's stored position goes to
            /// SelectWishListCommand.
            /// </summary>
            private void ItemClick(object sender, EventArgs args)
            {
                if (currentActionItem != null)
                {
                    currentActionItem.EndAction();
                    currentActionItem = null;
                    return;
                }

                var itemView = sender as WishListItemView;

                if (itemView != null)
                {
                    // The position stored by GetBindableView, naming the item this row was last
                    // bound to.
                    var dataSourceIndex = (int)itemView.Tag;
                    var cartLine = ItemsSource.ElementAt(dataSourceIndex) as WishListCollectionItemViewModel;
                    viewModel.SelectWishListCommand.Execute(cartLine);
                }
            }

            private void OnDeleteActionClick(object sender, EventArgs args)
            {
                var itemView = sender as WishListItemView;

                if (itemView != null)
                {
                    var dataSourceIndex = (int)itemView.Tag;
                    var wishList = ItemsSource.ElementAt(dataSourceIndex) as WishListCollectionItemViewModel;
                    viewModel.DeleteWishListCommand.Execute(wishList);
                }
            }

            private void OnLeaveActionClick(object sender, EventArgs args)
            {
                var itemView = sender as WishListItemView;

                if (itemView != null)
                {
                    var dataSourceIndex = (int)itemView.Tag;
                    var wishList = ItemsSource.ElementAt(dataSourceIndex) as WishListCollectionItemViewModel;
                    viewModel.LeaveWishListCommand.Execute(wishList);
                }
            }

            /// <summary>
            /// Unlike a plain tap, closing an open action here does not stop the add-to-cart
            /// command from running.
            /// </summary>
            private void OnAddToCartClick(object sender, EventArgs args)
            {
                if (currentActionItem != null)
                {
                    currentActionItem.EndAction();
                    currentActionItem = null;
                }

                var itemView = sender as WishListItemView;
                if (itemView != null)
                {
                    var dataSourceIndex = (int)itemView.Tag;
                    var wishList = ItemsSource.ElementAt(dataSourceIndex) as WishListCollectionItemViewModel;
                    viewModel.AddWishListToCartCommand.Execute(wishList);
                }
            }
        }
    }
}
