/*
 * Lists orders in a swipeable list and forwards row taps and swipe-revealed reorder actions to
 * view-model commands. The fragment builds the adapter when its view is created, subscribes to the
 * adapter's click and reorder events and to the list's scroll state, and drops those subscriptions
 * in OnDestroyView. On each scroll-state change, any open swipe action is closed and the order at
 * the last visible position goes to OrderAppearingCommand. The adapter tags every row with its
 * position and tracks at most one row whose action is revealed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels.Order;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Base;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Fragments.Order
{
    /// <summary>
    /// The fragment is shown inside the main view model's content_frame.
    /// </summary>
    [MvxFragmentPresentation(typeof(Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame, false)]
    [Register("OrderListFragment")]
    public class OrderListFragment : BaseFragment<OrderListViewModel>
    {
        private SwipeToListView orderListView;
        
        protected override int FragmentId => Resource.Layout.fragment_order_list;     
        protected override bool HasBackButton => true;
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);            
            orderListView = view.FindViewById<SwipeToListView>(Resource.Id.orderListView);
            // Without orderListView in the layout, the view loads with no adapter or handlers
            // attached.
            if (orderListView != null)
            {
                orderListView.ScrollStateChanged += OrderListViewScrollStateChangedEventHandler;
                var adapter = new OrderListAdapter(Activity, orderListView, (IMvxAndroidBindingContext)this.BindingContext);
                adapter.OnItemClickEvent += OrderListAdapterOnItemClickEvent;
                adapter.OnReorderEvent += OrderListAdapterOnReorderEvent;
                orderListView.Adapter = adapter;
            }
        }

        /// <summary>
        /// Event handlers must return void, so this wrapper awaits the Task-returning handler
        /// below.
        /// </summary>
        private async void OrderListViewScrollStateChangedEventHandler(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            await ListViewOnScrollStateChanged(sender, e);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Paired with the removal in OnStop, so the root-view layout listener is active only
            // between resume and stop.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop()
        {
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            // The adapter is read back from the list so the same instance that received the
            // handlers in OnViewCreated loses them.
            var adapter = (OrderListAdapter)orderListView?.Adapter;

            adapter.OnItemClickEvent -= OrderListAdapterOnItemClickEvent;
            adapter.OnReorderEvent -= OrderListAdapterOnReorderEvent;
            orderListView.ScrollStateChanged -= OrderListViewScrollStateChangedEventHandler;

            base.OnDestroyView();
        }

        private void OrderListAdapterOnItemClickEvent(object sender, API.Models.Order e)
        {
            ViewModel.SelectOrderCommand.Execute(e);
        }

        private void OrderListAdapterOnReorderEvent(object sender, int e)
        {
            // The reorder event carries a row position, not an Order, and the command receives
            // that position.
            ViewModel.ReorderAllProductsCommand.Execute(e);
        }

        private async Task ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs scrollStateChangedEventArgs)
        {
            // Any scroll-state change first closes an open swipe action before reporting the last
            // visible order.
            var listView = this.View.FindViewById<MvxListView>(Resource.Id.orderListView);
            (listView.Adapter as OrderListAdapter)?.ListScroll();

            var lastVisibleItem = listView.LastVisiblePosition;

            // LastVisiblePosition can be past the loaded models or equal to -1 when the list is
            // empty. Only positions from 0 up to below Count are passed on.
            if (lastVisibleItem >= 0 && lastVisibleItem < ViewModel.ModelList.Count)
            {
                // With 20 loaded orders and last visible position 19, ModelList[19] is passed. A
                // position of 20 or -1 is skipped.
                await ViewModel.OrderAppearingCommand.ExecuteAsync(ViewModel.ModelList[lastVisibleItem]);
            }
        }

        /// <summary>
        /// currentActionItem is the row whose swipe action is open, if any. A tap or scroll while
        /// one is open only closes it.
        /// </summary>
        private class OrderListAdapter : MvxAdapter
        {
            private readonly SwipeToListView listView;
            private SwipeToClickListItemView currentActionItem;
            public event EventHandler<API.Models.Order> OnItemClickEvent;
            public event EventHandler<int> OnReorderEvent;

            public OrderListAdapter(Android.Content.Context context, SwipeToListView listView, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.listView = listView;
            }

            /// <summary>
            /// Reports zero instead of throwing when ItemsSource is null.
            /// </summary>
            public override int Count => this.ItemsSource?.Count() ?? 0;

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var itemView = (SwipeToClickListItemView)base.GetBindableView(convertView, dataContext, parent, templateId);
                // The tag holds the row's position in ItemsSource, which lets the click and
                // reorder handlers map a view back to its order.
                itemView.Tag = this.ItemsSource.GetPosition(dataContext);
                // Removing before adding stops a recycled convertView from collecting one more
                // subscription each time it is rebound.
                itemView.OnItemClick -= ItemClick;
                itemView.OnItemClick += ItemClick;
                itemView.OnActionStateChange -= ItemActionStateChanged;
                itemView.OnActionStateChange += ItemActionStateChanged;
                return itemView;
            }

            public override void NotifyDataSetChanged()
            {
                // When the source is cleared, handlers are detached from the rows still shown
                // before the base refresh runs.
                if (this.ItemsSource == null)
                {
                    for (int i = 0; i < listView.ChildCount; i++)
                    {
                        if (listView.GetChildAt(i) is SwipeToClickListItemView itemView)
                        {
                            itemView.OnItemClick -= ItemClick;
                            itemView.OnActionStateChange -= ItemActionStateChanged;
                        }
                    }
                }

                base.NotifyDataSetChanged();
            }

            /// <summary>
            /// Called on every scroll-state change: it closes the open action row and forgets it.
            /// </summary>
            public void ListScroll()
            {
                this.currentActionItem?.EndAction();
                this.currentActionItem = null;
            }

            private void ItemActionStateChanged(object sender, SwipeToClickListItemView.ActionState state)
            {
                var itemView = sender as SwipeToClickListItemView;
                switch (state)
                {
                    // Reorder fires with the tagged position, then the open row is closed and
                    // cleared.
                    case SwipeToClickListItemView.ActionState.ActionClicked:
                        if (itemView != null)
                        {
                            var position = (int) itemView.Tag;
                            OnReorderEvent?.Invoke(this, position);
                        }
                        this.currentActionItem?.EndAction();
                        this.currentActionItem = null;
                        break;
                    case SwipeToClickListItemView.ActionState.ActionHidden:
                        this.currentActionItem = null;
                        break;
                    // A row starting a reveal closes whichever row was open, so at most one action
                    // is shown at a time.
                    case SwipeToClickListItemView.ActionState.ActionRevealPossible:
                        this.currentActionItem?.EndAction();
                        this.currentActionItem = null;
                        break;
                    // The revealed row is remembered so a later tap, scroll or new reveal can
                    // close it.
                    case SwipeToClickListItemView.ActionState.ActionRevealed:
                        if (itemView != null)
                        {
                            this.currentActionItem = itemView;
                        }
                        break;
                }
            }

            private void ItemClick(object sender, System.EventArgs args)
            {
                // While an action is open, a tap only closes it and does not select an order.
                if (this.currentActionItem != null)
                {
                    this.currentActionItem.EndAction();
                    this.currentActionItem = null;
                }
                else
                {
                    var item = sender as SwipeToListItemView;
                    if (item != null)
                    {
                        int position = (int)item.Tag;
                        // ElementAt walks the source to the tagged position, so the tag must still
                        // match the source order. For example, tag 3 yields the fourth item.
                        OnItemClickEvent?.Invoke(this, (API.Models.Order)this.ItemsSource.ElementAt(position));
                    }
                }
            }
        }
    }
}
