/*
 * Hosts a brand product line screen bound to its view model. The view model supplies the toolbar
 * title and a mode that chooses between a list view and a three-column grid. OnViewCreated sets up
 * the toolbar and finds both views before applying the bindings. This order lets the first bound
 * values reach the toolbar and the collection views directly.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Brand;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Fragments.Category
{
    /// <summary>
    /// Shown inside content_frame, not added to the back stack and not cached, so each navigation
    /// here builds a new fragment and view.
    /// </summary>
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.content_frame, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("BrandProductLineFragment")]
    public class BrandProductLineFragment : BaseFragment<BrandProductLineViewModel>
    {
        private DefaultWhiteToolbar toolbar;
        private string title;
        private MvxListView listView;
        private MvxRecyclerView gridView;

        protected override int FragmentId => Resource.Layout.brand_product_line_fragment;

        protected override bool HasBackButton => true;

        /// <summary>
        /// Bound from the view model's Title. The field always keeps the value, and the toolbar
        /// text is updated only when the toolbar reference has already been set by SetupToolbar.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (toolbar != null)
                {
                    toolbar.TitleText = value;
                }
            }
        }

        /// <summary>
        /// Binding target with no getter. It makes the list visible for ListView and the grid
        /// visible for GridView, hiding the other. Any other value hides both, and null views are
        /// left alone.
        /// </summary>
        public ListPresentationMode ListPresentationMode
        {
            set
            {
                if (listView != null)
                {
                    listView.Visibility = value == ListPresentationMode.ListView ? ViewStates.Visible : ViewStates.Gone;
                }

                if (gridView != null)
                {
                    gridView.Visibility = value == ListPresentationMode.GridView ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetupToolbar();

            listView = View.FindViewById<MvxListView>(Resource.Id.brand_product_line_list_view);

            gridView = View.FindViewById<MvxRecyclerView>(Resource.Id.brand_product_line_grid_view);
            // Three columns per row. The 8 dp spacing is converted to pixels for the device before
            // SpacesItemDecoration applies it.
            gridView.SetLayoutManager(new GridLayoutManager(Activity, 3));
            var decoration = MeasurementConverter.ConvertDpToPixels(Context, 8);
            gridView.AddItemDecoration(new SpacesItemDecoration(decoration));

            var set = this.CreateBindingSet<BrandProductLineFragment, BrandProductLineViewModel>();

            set.Bind(this).For(nameof(ListPresentationMode)).To(vm => vm.ListPresentationMode);
            set.Bind(this).For(x => x.Title).To(vm => vm.Title);
            
            set.Apply();
        }

        /// <summary>
        /// Uses the fragment's inflated View, so it has to follow base.OnViewCreated. It sets the
        /// back button, primary colour and hides list options.
        /// </summary>
        private void SetupToolbar()
        {
            toolbar = View.FindViewById<DefaultWhiteToolbar>(Resource.Id.toolbar);
            toolbar.HasBackButton = HasBackButton;
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
            toolbar.HasListOptions = false;
        }
    }
}
