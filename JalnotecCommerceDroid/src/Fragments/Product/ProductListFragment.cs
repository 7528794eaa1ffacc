/*
 * Provides product list screens that show the view model's ModelList either as a list or as a
 * two-column grid, and report scrolling back to the view model. The generic base binds offline
 * state to hiding the sort and filter buttons, wires scroll handlers on whichever of the two views
 * the layout contains, and binds the filter count badge. On each scroll event it takes the last
 * visible position, checks it against ModelList, and runs ProductAppearingCommand with that item.
 * ProductListFragment adds switching between list and grid through a bound ListPresentationMode,
 * and adds and removes a global layout listener on resume and stop.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Droid.Fragments.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

using MvvmCross.DroidX.RecyclerView;

namespace Jalnotec.Commerce.Droid.Fragments.Product
{
    public abstract class ProductListBaseFragment<TViewModel> : BaseFragment<TViewModel> where TViewModel : ProductListViewModel
    {
        protected SearchView SearchView;
        protected MvxListView ListView;
        /// <summary>
        /// Subclasses decide where these views come from. Any of them may return null, and every
        /// use here checks for that.
        /// </summary>
        protected abstract ImageButton SortButton { get; }
        protected abstract ImageButton FilterButton { get; }
        protected abstract TextView FilterNumberView { get; }

        /// <summary>
        /// Write-only target for the IsOffline binding. True hides the sort and filter buttons with
        /// Gone so they take no space, and false shows them again.
        /// </summary>
        public bool IsOffline
        {
            set
            {
                if (SortButton != null)
                    SortButton.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
                if (FilterButton != null)
                    FilterButton.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// The binding context is made ready before base.OnCreate, so BindingContext can be used
        /// later when OnViewCreated builds bindings and the adapter.
        /// </summary>
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            this.EnsureBindingContextIsSet(savedInstanceState);
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The set is typed to ProductListViewModel, which the TViewModel constraint
            // guarantees, so this one base class serves every derived view model.
            var set = this.CreateBindingSet<ProductListBaseFragment<TViewModel>, ProductListViewModel>();
            set.Bind(this).For(nameof(IsOffline)).To(vm => vm.IsOffline);
            // The layout may contain a list, a grid, or both. Each is wired only if it is found.
            ListView = View?.FindViewById<MvxListView>(Resource.Id.listView);
            
            if (ListView != null)
            {
                // Fires when the scroll state changes, for example when a fling ends, rather than
                // on every pixel scrolled.
                ListView.ScrollStateChanged += async (sender, args) => await ListViewOnScrollStateChanged(sender, args);

                // The adapter shares the fragment's binding context, so list items bind against
                // the same view model.
                var adapter = new ProductListViewAdapter(Activity, (IMvxAndroidBindingContext) BindingContext);
                ListView.Adapter = adapter;
            }

            var recyclerView = View?.FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);

            if (recyclerView != null)
            {
                // Two columns per row. The appearing check still works per item, because it asks
                // the layout manager for the last visible item position.
                var layoutManager = new GridLayoutManager(Context, 2);
                recyclerView.SetLayoutManager(layoutManager);
                // ScrollChange fires on every change of scroll offset, so the command can run many
                // times for the same last item during a single scroll.
                recyclerView.ScrollChange += async (sender, args) => await GridViewOnScrollStateChanged(sender, args);
            }
            set.Apply();

            // Runs after the main set is applied. It builds its own binding set only when the
            // activity supplies a count view.
            SetupFilterNumber();
        }

        private async Task ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs scrollStateChangedEventArgs)
        {
            var listView = sender as MvxListView;
            if (listView == null || listView.Adapter == null || ViewModel?.ModelList == null)
                return;
            
            // The last visible row is treated as the item that has just appeared.
            var position = ListView.LastVisiblePosition;
            // With 20 items, a position of 19 passes. A position of -1, reported when nothing is
            // visible, is rejected, and so is 20, which can occur after the data shrank. Rejected
            // positions return without running the command.
            if (position < 0 || position >= ViewModel.ModelList.Count)
                return;
            
            await ViewModel.ProductAppearingCommand.ExecuteAsync(ViewModel.ModelList[position]);
        }
        
        private async Task GridViewOnScrollStateChanged(object sender, View.ScrollChangeEventArgs e)
        {
            var recyclerView = sender as MvxRecyclerView;
            if (recyclerView == null || recyclerView.GetLayoutManager() == null || ViewModel?.ModelList == null)
                return;

            // The cast holds because OnViewCreated installs a GridLayoutManager on this view.
            var position = ((GridLayoutManager) recyclerView.GetLayoutManager()).FindLastVisibleItemPosition();
            if (position < 0 || position >= ViewModel.ModelList.Count)
                return;

            await ViewModel.ProductAppearingCommand.ExecuteAsync(ViewModel.ModelList[position]);
        }

        private void SetupFilterNumber()
        {
            if (FilterNumberView != null)
            {
                var filterNumberViewBindingSet = this.CreateBindingSet<ProductListBaseFragment<TViewModel>, TViewModel>();
                filterNumberViewBindingSet.Bind(FilterNumberView).For(v => v.Text).To(vm => vm.SelectedFilterCount);
                // The same count drives Visibility through the Visibility converter, so the badge
                // shows or hides as the count changes. The exact rule belongs to that converter.
                filterNumberViewBindingSet.Bind(FilterNumberView).For(v => v.Visibility).To(vm => vm.SelectedFilterCount).WithConversion("Visibility");
                filterNumberViewBindingSet.Apply();
            }
        }

        /// <summary>
        /// Adds nothing to MvxAdapter: each view comes from the base class unchanged.
        /// </summary>
        private class ProductListViewAdapter : MvxAdapter
        {
            public ProductListViewAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            { }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var view = base.GetBindableView(convertView, dataContext, parent, templateId);
                return view;
            }
        }
    }

    /// <summary>
    /// Shown in the activity's content_frame and pushed onto the back stack, so the back key
    /// returns to the previous fragment. The Register attribute fixes the Java class name.
    /// </summary>
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.content_frame, AddToBackStack = true)]
    [Android.Runtime.Register("jalnotec.commerce.droid.fragments.ProductListFragment")]
    public class ProductListFragment : ProductListBaseFragment<ProductListViewModel>
    {
        private MvxListView listView;
        private MvxRecyclerView recyclerView;

        
        /// <summary>
        /// Looked up in the host activity's header bar. It is null while the fragment has no
        /// activity.
        /// </summary>
        protected override ImageButton OverflowMenuButton =>
            Activity?.FindViewById<ImageButton>(Resource.Id.headerBarOverflow);

        /// <summary>
        /// Bound to the view model's mode. ListView shows only the list and GridView shows only the
        /// grid, while any other value hides both.
        /// </summary>
        public ListPresentationMode ListPresentationMode
        {
            set
            {
                if(listView != null)
                    listView.Visibility = value == ListPresentationMode.ListView ? ViewStates.Visible : ViewStates.Gone;
                if (recyclerView != null)
                    recyclerView.Visibility = value == ListPresentationMode.GridView ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            this.EnsureBindingContextIsSet(savedInstanceState);
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Base setup runs first, so the adapter, scroll handlers and offline binding exist before
        /// the presentation mode is bound.
        /// </summary>
        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Cached before the binding is applied, so the first mode value pushed by the binding
            // can already toggle both views.
            listView = View.FindViewById<MvxListView>(Resource.Id.listView);
            recyclerView = View.FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);

            var set = this.CreateBindingSet<ProductListFragment, ProductListViewModel>();
            set.Bind(this).For(nameof(ListPresentationMode)).To(vm => vm.ListPresentationMode);
            set.Apply();
        }

        /// <summary>
        /// The listener is attached whenever the screen comes to the front. OnStop removes it
        /// again, keeping the two calls paired.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop()
        {
            // The keyboard is dismissed before the fragment stops, so it does not stay open over
            // the next screen.
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }
        
        protected override int FragmentId => Resource.Layout.fragment_product_list;
        /// <summary>
        /// The sort, filter and count views live in the activity's header, not in the fragment
        /// layout, so each access searches the activity.
        /// </summary>
        protected override ImageButton SortButton => Activity.FindViewById<ImageButton>(Resource.Id.product_filter_sort);
        protected override ImageButton FilterButton => Activity.FindViewById<ImageButton>(Resource.Id.product_filter);
        protected override TextView FilterNumberView => Activity.FindViewById<TextView>(Resource.Id.filter_number);

        protected override bool HasBackButton => true;
    }
}
