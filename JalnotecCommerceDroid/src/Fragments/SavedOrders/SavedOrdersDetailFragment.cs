/*
 * Shows one saved order as a list of header, cart-line, footer and section rows, with
 * swipe-revealed actions on cart lines. The fragment hands a private adapter its view model and
 * list, closes any open action when the list scrolls, and binds the toolbar title. On every bind,
 * the adapter gives each CartLineViewModel its own add-to-cart and add-to-list commands, which
 * close any open swipe action and then run the matching view model command. The adapter keeps the
 * one row whose action is revealed in currentActionItem and closes it on scroll, on action click,
 * or when another reveal becomes possible.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.SavedOrders
{
    [MvxFragmentPresentation(typeof(Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame)]
    [Register("jalnotec.commerce.droid.fragments.SavedOrdersDetailFragment")]
    public class SavedOrdersDetailFragment : BaseFragment<SavedOrdersDetailViewModel>
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            // Runs before base.OnCreate so BindingContext exists before the base lifecycle, and
            // OnViewCreated later casts it and passes it to the adapter.
            this.EnsureBindingContextIsSet();
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // If the layout has no such list, no adapter or scroll handler is set, but the toolbar
            // is still set up.
            var listView = View?.FindViewById<MvxListView>(Resource.Id.savedOrdersDetailListView);
            if (listView != null)
            {
                // Any scroll state change closes a revealed row action.
                listView.ScrollStateChanged += ListViewOnScrollStateChanged;
                var adapter = new SavedOrdersDetailAdapter(this.ViewModel, listView,Activity, (IMvxAndroidBindingContext)BindingContext);
                listView.Adapter = adapter;
            }

            SetupToolbar();
        }

        private void SetupToolbar()
        {
            // The binding set is applied even when no toolbar is found; it then has no bindings.
            var bindingSet = this.CreateBindingSet<SavedOrdersDetailFragment, SavedOrdersDetailViewModel>();
            
            var toolbar = (DefaultToolbar)View?.FindViewById(Resource.Id.toolbar);
            if (toolbar != null)
            {
                var middleColor = Core.AppColors.MediumGrayTextColor.ToNativeColor();
                var buttonPrimaryColor = Core.AppColors.PrimaryColor.ToNativeColor();

                toolbar.HasBackButton = HasBackButton;
                toolbar.HasListOptions = false;
                toolbar.PrimaryColor = Core.AppColors.PrimaryColor.ToNativeColor();
                toolbar.SetBackgroundColor(Android.Graphics.Color.White);
                toolbar.SetTitleTextColor(middleColor);
                // ViewModel is dereferenced here, so the fragment must have its view model before
                // its view is created.
                toolbar.SetBackEvent(new EventHandler(ViewModel.BackEvent));

                bindingSet.Bind(toolbar)
                          .For(nameof(toolbar.TitleText))
                          .To(vm => vm.Title);
            }
            bindingSet.Apply();
        }

        protected override bool HasBackButton => true;

        private void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            // The list is found again from the view instead of being stored; if the list or
            // adapter is missing, the call is skipped.
            var listView = View?.FindViewById<MvxListView>(Resource.Id.savedOrdersDetailListView);

            (listView?.Adapter as SavedOrdersDetailAdapter)?.ListScroll();
        }

        protected override int FragmentId => Resource.Layout.fragment_savedorders_detail;

        private class SavedOrdersDetailAdapter : MvxAdapter
        {
            private Helpers.SwipeToClickListItemView currentActionItem;
            private readonly SavedOrdersDetailViewModel viewModel;
            private readonly ListView listView;
            public SavedOrdersDetailAdapter(SavedOrdersDetailViewModel viewModel, ListView listView, Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.viewModel = viewModel;
                this.listView = listView;
            }
            
            /// <summary>
            /// Layout choice: the header only for a SavedOrdersDetailViewModel at position 0; a
            /// CartLineViewModel gets the item row, the footer view model gets the footer, titled
            /// groups and anything else get the section row; items that are not
            /// FlatListCellViewModel fall back to the spacer.
            /// </summary>
            protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
            {
                if (GetRawItem(position) is FlatListCellViewModel flatListCell)
                {
                    MvxFrameControl flatListControl;

                    if (string.IsNullOrEmpty(flatListCell.GroupTitle))
                    {
                        if (flatListCell.ViewModel is SavedOrdersDetailViewModel
                            && position == 0)
                        {
                            flatListControl = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.item_savedorders_detail_header);
                        }
                        else
                        {
                            if (flatListCell.ViewModel is CartLineViewModel cartLine)
                            {
                                flatListControl = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.item_savedorders_detail);
                                
                                // Set on every bind, so a cart line always runs this adapter's
                                // commands, which close the open swipe action before passing the
                                // line on.
                                cartLine.AddToCartCommand = AddToCartCommand;
                                cartLine.AddToListCommand = AddToListCommand;

                                if (flatListControl is SavedOrdersDetailItemView savedOrdersDetailItem)
                                {
                                    // Removing before adding stops a recycled row from raising the
                                    // handler twice.
                                    savedOrdersDetailItem.OnActionStateChange -= ItemActionStateChanged;
                                    savedOrdersDetailItem.OnActionStateChange += ItemActionStateChanged;
                                }
                            }
                            else if (flatListCell.ViewModel is SavedOrdersDetailFooterViewModel)
                            {
                                flatListControl = (MvxFrameControl)GetBindableView(convertView, flatListCell.ViewModel, parent, Resource.Layout.item_savedorders_detail_footer);
                            }
                            else
                            {
                                flatListControl = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.item_savedorders_section);
                            }
                        }
                    }
                    else
                    {
                        flatListControl = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.item_savedorders_section);
                    }

                    flatListControl.DataContext = flatListCell;

                    return flatListControl;
                }

                return base.GetView(position, convertView, parent, Resource.Layout.item_spacer);
            }
            
            public void ListScroll()
            {
                EndAction();
            }

            /// <summary>
            /// Keeps at most one revealed row: a click or a possible new reveal closes the tracked
            /// row, a hide forgets it, and a reveal records the sender when it is a
            /// SwipeToClickListItemView.
            /// </summary>
            private void ItemActionStateChanged(object sender, Helpers.SwipeToClickListItemView.ActionState state)
            {
                switch (state)
                {
                    case Helpers.SwipeToClickListItemView.ActionState.ActionClicked:
                        this.EndAction();
                        break;
                    case Helpers.SwipeToClickListItemView.ActionState.ActionHidden:
                        currentActionItem = null;
                        break;
                    case Helpers.SwipeToClickListItemView.ActionState.ActionRevealPossible:
                        this.EndAction();
                        break;
                    case Helpers.SwipeToClickListItemView.ActionState.ActionRevealed:
                        if (sender is Helpers.SwipeToClickListItemView )
                        {
                            this.currentActionItem = sender as SwipeToClickListItemView;
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Closes the tracked row's action, if any, and forgets it; safe to call when nothing
            /// is open.
            /// </summary>
            private void EndAction()
            {
                currentActionItem?.EndAction();
                currentActionItem = null;
            }

            private MvxAsyncCommand<CartLineViewModel> addToCartCommand;
            /// <summary>
            /// Created once on first use, so every cart line shares the same command instance.
            /// </summary>
            public MvxAsyncCommand<CartLineViewModel> AddToCartCommand => addToCartCommand ??
            (addToCartCommand = new MvxAsyncCommand<CartLineViewModel>(AddToCart));

            private async Task AddToCart(CartLineViewModel cartLineViewModel)
            {
                // The revealed action is closed first so the row is back in place when the view
                // model command runs.
                EndAction();
                viewModel?.AddToCartCommand?.Execute(cartLineViewModel);
            }

            private MvxAsyncCommand<CartLineViewModel> addToListCommand;
            public MvxAsyncCommand<CartLineViewModel> AddToListCommand => addToListCommand ??
            (addToListCommand = new MvxAsyncCommand<CartLineViewModel>(AddToList));

            /// <summary>
            /// Same order as AddToCart: close the open action, then run the view model's
            /// add-to-list command with the line.
            /// </summary>
            private async Task AddToList(CartLineViewModel cartLineViewModel)
            {
                EndAction();
                viewModel?.AddToListCommand?.Execute(cartLineViewModel);
            }
        }
    }
}
