/*
 * Hosts a brand category screen where the view model sets the toolbar title and picks which of two
 * collection views is visible. OnViewCreated lets the base class finish first. It then configures
 * the toolbar and finds the list view and a three-column grid. The bindings are applied only after
 * that, so both setters can reach their views.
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
    /// Placed in content_frame, kept off the back stack and not cached, so returning here creates a
    /// fresh fragment and view.
    /// </summary>
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.content_frame, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("BrandCategoryFragment")]
    public class BrandCategoryFragment : BaseFragment<BrandCategoryViewModel>
    {
        private DefaultWhiteToolbar toolbar;
        private string title;
        private MvxListView listView;
        private MvxRecyclerView gridView;

        protected override int FragmentId => Resource.Layout.brand_category_fragment;

        protected override bool HasBackButton => true;

        /// <summary>
        /// Bound from the view model's Title. The value is always stored, but it reaches the
        /// toolbar only once SetupToolbar has found the toolbar, which OnViewCreated does before
        /// applying the bindings.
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
        /// Write-only binding target. ListView shows only the list, GridView shows only the grid,
        /// and any other value hides both. A view that has not been found yet is skipped.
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

            listView = View.FindViewById<MvxListView>(Resource.Id.brand_category_list_view);

            gridView = View.FindViewById<MvxRecyclerView>(Resource.Id.brand_category_grid_view);
            // Grid of three columns, with an 8 dp gap, converted to pixels for this screen, added
            // around items by SpacesItemDecoration.
            gridView.SetLayoutManager(new GridLayoutManager(Activity, 3));
            var decoration = MeasurementConverter.ConvertDpToPixels(Context, 8);
            gridView.AddItemDecoration(new SpacesItemDecoration(decoration));

            var set = this.CreateBindingSet<BrandCategoryFragment, BrandCategoryViewModel>();

            set.Bind(this).For(nameof(ListPresentationMode)).To(vm => vm.ListPresentationMode);
            set.Bind(this).For(x => x.Title).To(vm => vm.Title);

            set.Apply();
        }

        /// <summary>
        /// Reads from the inflated root, so it must run after base.OnViewCreated. It also turns off
        /// list options and applies the app's primary colour.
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
