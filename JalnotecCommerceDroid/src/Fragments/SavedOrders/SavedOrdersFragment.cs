/*
 * Lists saved orders with swipe actions on each row, opens an order when its row is tapped, and
 * reports scrolling to the view model. The fragment gives its adapter the view model's
 * SelectSavedOrdersCommand. On each scroll state change, it closes any revealed action and runs
 * SavedOrdersAppearingCommand with the model at the last visible position. The adapter tags each
 * row view with its position in ItemsSource and subscribes to its click and action-state events. A
 * tap while an action is revealed only closes that action; otherwise, the tagged item is sent to
 * the select command.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Binding.Extensions;
using System;
using Android.Graphics;
using Android.Runtime;
using Jalnotec.Commerce.Core;

namespace Jalnotec.Commerce.Droid.Fragments.SavedOrders
{
    [MvxFragmentPresentation(typeof(Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame)]
    [Register("jalnotec.commerce.droid.fragments.SavedOrdersFragment")]
    public class SavedOrdersFragment : BaseFragment<SavedOrdersViewModel>
    {
        /// <summary>
        /// The overflow button is looked up in the Activity's toolbar, not in this fragment's view.
        /// </summary>
        protected override ImageButton OverflowMenuButton => Activity?.FindViewById<ImageButton>(Resource.Id.mainToolbarOptionsButton);

        protected override int FragmentId => Resource.Layout.fragment_savedorders_all;
        protected override bool HasBackButton => false;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var listView = view.FindViewById<SwipeToListView>(Resource.Id.savedOrdersListView);
            if (listView != null)
            {
                listView.ScrollStateChanged += ListViewOnScrollStateChanged;
                var adapter = new SavedOrdersAdapter(Activity, listView, (IMvxAndroidBindingContext)BindingContext);
                // The command is read once here; if ViewModel is null, the adapter keeps a null
                // command and taps do nothing.
                adapter.SelectSavedOrdersCommand = this.ViewModel?.SelectSavedOrdersCommand;
                listView.Adapter = adapter;
            }
        }
        
        public override void OnResume()
        {
            base.OnResume();
            // Paired with the removal in OnStop, not OnPause, so the listener stays attached while
            // the fragment is paused.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop()
        {
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        /// <summary>
        /// Example: with rows 0 to 7 visible and ModelList holding 10 items, ModelList[7] is passed
        /// to SavedOrdersAppearingCommand.
        /// </summary>
        private async void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            MvxListView listView = this.View.FindViewById<MvxListView>(Resource.Id.savedOrdersListView);
            (listView.Adapter as SavedOrdersAdapter)?.ListScroll();

            var lastVisablePosition = listView.LastVisiblePosition;

            // This guard keeps the index inside ModelList when the list shows more rows than the
            // model holds, or none (-1).
            if (lastVisablePosition >= 0 && lastVisablePosition < ViewModel.ModelList.Count)
            {
                await ViewModel.SavedOrdersAppearingCommand.ExecuteAsync(ViewModel.ModelList[lastVisablePosition]);
            }
        }
        
        private class SavedOrdersAdapter : MvxAdapter
        {
            public MvxCommand<SavedOrdersItemViewModel> SelectSavedOrdersCommand { get; set; }

            private readonly SwipeToListView listView;

            public SavedOrdersAdapter(Context context, SwipeToListView listView, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.listView = listView;
            }

            /// <summary>
            /// A null ItemsSource counts as zero rows.
            /// </summary>
            public override int Count
            {
                get
                {
                    if (ItemsSource != null)
                    {
                        return ItemsSource.Count();
                    }

                    return 0;
                }
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // Every bound view is cast to SavedOrdersItemView, so the item template must
                // inflate that type.
                var view = (SavedOrdersItemView)base.GetBindableView(convertView, dataContext, parent, templateId);

                if (view != null)
                {
                    // The position is kept in the view's Tag; ItemClick reads it back to find the
                    // row's item.
                    int position = ItemsSource.GetPosition(dataContext);
                    view.Tag = position;
                    // Removing before adding keeps a recycled row from calling each handler twice.
                    view.OnItemClick -= ItemClick;
                    view.OnItemClick += ItemClick;
                    view.OnActionStateChange -= ItemActionStateChanged;
                    view.OnActionStateChange += ItemActionStateChanged;
                }

                return view;
            }
            
            public override void NotifyDataSetChanged()
            {
                // When the source is cleared, visible rows are unhooked so they no longer call
                // back into this adapter.
                if (ItemsSource == null)
                {
                    for (int i = 0; i < listView?.ChildCount; i++)
                    {
                        if (listView?.GetChildAt(i) is Helpers.SavedOrdersItemView savedOrdersItem)
                        {
                            savedOrdersItem.OnItemClick -= ItemClick;
                            savedOrdersItem.OnActionStateChange -= ItemActionStateChanged;
                        }
                    }
                }

                base.NotifyDataSetChanged();
            }

            public void ListScroll()
            {
                currentActionItem?.EndAction();
                currentActionItem = null;
            }

            private Helpers.SwipeToClickListItemView currentActionItem;
            private void ItemActionStateChanged(object sender, Helpers.SwipeToClickListItemView.ActionState state)
            {
                // Same bookkeeping as the detail list: at most one row stays revealed, and a click
                // or a possible new reveal closes it.
                var item = sender as Helpers.SwipeToClickListItemView;
                switch (state)
                {
                    case Helpers.SwipeToClickListItemView.ActionState.ActionClicked:
                        currentActionItem?.EndAction();
                        currentActionItem = null;
                        break;
                    case Helpers.SwipeToClickListItemView.ActionState.ActionHidden:
                        currentActionItem = null;
                        break;
                    case Helpers.SwipeToClickListItemView.ActionState.ActionRevealPossible:
                        currentActionItem?.EndAction();
                        currentActionItem = null;
                        break;
                    case Helpers.SwipeToClickListItemView.ActionState.ActionRevealed:
                        if (item != null)
                        {
                            currentActionItem = item;
                        }
                        break;
                    default:
                        break;
                }
            }
            
            private void ItemClick(object sender, EventArgs args)
            {
                // A tap while a row's action is revealed only closes that action and is not
                // treated as a selection.
                if (currentActionItem != null)
                {
                    currentActionItem.EndAction();
                    currentActionItem = null;
                    return;
                }

                var view = sender as SavedOrdersItemView;
                if (view != null)
                {
                    var position = (int)view.Tag;
                    // The tag set in GetBindableView indexes ItemsSource, so the tap resolves to
                    // the item bound at that position.
                    var viewModel = (SavedOrdersItemViewModel)ItemsSource?.ElementAt(position);

                    if(viewModel != null)
                    {
                        SelectSavedOrdersCommand?.Execute(viewModel);
                    }
                }
            }
        }
    }
}
