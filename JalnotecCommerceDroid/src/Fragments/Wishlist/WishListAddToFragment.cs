/*
 * Shows a full-screen sheet of wish lists, hosted in the activity for MainViewModel, for picking a
 * list to add to. OnViewCreated sets up the toolbar, the list, and the SVG close and sort buttons,
 * then clears the bottom sheet's click listener and binds the toolbar title. Each scroll state
 * change reports the last visible wish list to WishListAppearingCommand. A tap is resolved by the
 * adapter: it reads the row position stored in the view's Tag and passes that item to
 * SelectWishListCommand.
 */
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Android.OS;
using Android.Widget;
using Android.Content;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Binding.Extensions;

namespace Jalnotec.Commerce.Droid.Fragments.Wishlist
{
    [FullscreenFragmentPresentation(
        ActivityHostViewModelType = typeof(MainViewModel),
        FragmentContentId = Resource.Id.fullscreen,
        AddToBackStack = false,
        IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.WishListAddToFragment")]
    public class WishListAddToFragment : BaseFragment<WishListAddToViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_wish_list_add_to;

        /// <summary>
        /// Kept as a field because OnViewCreated binds its title after SetupToolbar has assigned
        /// it, so SetupToolbar must run first.
        /// </summary>
        DefaultWhiteToolbar toolbar;

        protected override bool HasBackButton => true;

        MvxListView listView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupListView();
            SetupSVGButtons();
            DisableClickListener();

            var bindingSet = this.CreateBindingSet<WishListAddToFragment, WishListAddToViewModel>();
            bindingSet.Bind(toolbar).For("TitleText").To(vm => vm.Title);
            bindingSet.Apply();
        }

        void SetupToolbar()
        {
            toolbar = View.FindViewById<DefaultWhiteToolbar>(Resource.Id.toolbar);
            toolbar.HasBackButton = HasBackButton;
            toolbar.PrimaryColor = Jalnotec.Commerce.Core.AppColors.PrimaryColor.ToNativeColor();
        }

        void SetupSVGButtons()
        {
            // ValueOf builds a single-colour state list, so the tint is the same in every button
            // state.
            var colorFilter = Android.Content.Res.ColorStateList.ValueOf(Jalnotec.Commerce.Core.AppColors.PrimaryColor.ToNativeColor());
            var closeButton = View?.FindViewById<SvgImageButton>(Resource.Id.closeButton);
            closeButton.ImageTintList = colorFilter;
            closeButton.ImagePath = closeButton.ImagePath;
            var sortButton = View?.FindViewById<SvgImageButton>(Resource.Id.sortButton);
            sortButton.ImageTintList = colorFilter;
            // The sort icon's size is set before its path is assigned.
            sortButton.ImageWidth = 16;
            sortButton.ImageHeight = 16;
            sortButton.ImagePath = "sort.svg";

            var bindingSet = this.CreateBindingSet<WishListAddToFragment, WishListAddToViewModel>();
            // A tap runs ShowSortMenuCommand, and the "CommandParameter" converter supplies the
            // sort button itself as the command parameter.
            bindingSet.Bind(sortButton).For("Click").To(vm => vm.ShowSortMenuCommand).WithConversion("CommandParameter", sortButton);
            // The button is enabled or disabled in step with CanExecuteSortCommand.
            bindingSet.Bind(sortButton).For("Enabled").To(vm => vm.CanExecuteSortCommand);
            bindingSet.Apply();
        }

        void SetupListView()
        {
            listView = View.FindViewById<MvxListView>(Resource.Id.listView);

            if (listView != null)
            {
                // The handler is attached each time the view is created, on the newly found list.
                listView.ScrollStateChanged += ListViewOnScrollStateChanged;
                var adapter = new WishListAddToAdapter(Activity, listView, ViewModel, BindingContext as IMvxAndroidBindingContext);
                listView.Adapter = adapter;
            }
        }

        async void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            if (listView != null)
            {
                var lastVisiblePosition = listView.LastVisiblePosition;
                // LastVisiblePosition can reach or pass the item count while the list is
                // refreshing, or be -1 when nothing is shown; this guard covers both bounds.
                if (lastVisiblePosition >= 0 && lastVisiblePosition < ViewModel.ModelList.Count)
                {
                    // The list position is used as an index into ModelList, so the rows must stay
                    // in the same order as ModelList. For example, with 10 items and position 9
                    // visible last, item 9 is reported.
                    await ViewModel.WishListAppearingCommand.ExecuteAsync(ViewModel.ModelList[(lastVisiblePosition)]);
                }
            }
        }

        private void DisableClickListener()
        {
            LinearLayout bottomSheet = (LinearLayout)View?.FindViewById(Resource.Id.cartWishListPopupSheet);
            if (bottomSheet != null)
            {
                // On Android, setting a click listener makes the view clickable even when the
                // listener is null, so the sheet takes taps itself instead of passing them to the
                // views behind it.
                bottomSheet.SetOnClickListener(null);
            }
        }

        private class WishListAddToAdapter : MvxAdapter
        {
            private readonly MvxListView listView;

            /// <summary>
            /// Used by ItemClick to run SelectWishListCommand.
            /// </summary>
            public WishListAddToViewModel viewModel;

            public WishListAddToAdapter(Context context, MvxListView listView, WishListAddToViewModel viewModel, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.listView = listView;
                this.viewModel = viewModel;
            }

            /// <summary>
            /// The count is worked out from ItemsSource through the binding extensions' Count(),
            /// not from a cached value.
            /// </summary>
            public override int Count => ItemsSource.Count();
        
            protected override View GetBindableView(global::Android.Views.View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var itemView = (WishListItemView)base.GetBindableView(convertView, dataContext, parent, templateId);

                // GetPosition finds the item's index in ItemsSource. The index is boxed into Tag
                // and unboxed in ItemClick.
                var index = ItemsSource.GetPosition(dataContext);
                itemView.Tag = index;

                // Removing the handler before adding it again means a recycled convertView never
                // holds more than one subscription.
                itemView.OnItemClick -= ItemClick;
                itemView.OnItemClick += ItemClick;
                return itemView;
            }

            public override void NotifyDataSetChanged()
            {
                // When the source is cleared, handlers are detached from the visible rows before
                // the base class refreshes the list.
                if (ItemsSource == null)
                {
                    for (int i = 0; i < listView.ChildCount; i++)
                    {
                        if (listView.GetChildAt(i) is WishListItemView itemView)
                        {
                            itemView.OnItemClick -= ItemClick;
                        }
                    }
                }

                base.NotifyDataSetChanged();
            }

            private void ItemClick(object sender, EventArgs args)
            {
                if (sender is WishListItemView itemView)
                {
                    // The index comes from the last time this view was bound. An item that is not
                    // a WishListCollectionItemViewModel becomes null, and null is then passed to
                    // the command.
                    var index = (int)itemView.Tag;
                    var selectedModel = ItemsSource.ElementAt(index) as WishListCollectionItemViewModel;
                    viewModel.SelectWishListCommand.Execute(selectedModel);
                }
            }
        }
    }
}
