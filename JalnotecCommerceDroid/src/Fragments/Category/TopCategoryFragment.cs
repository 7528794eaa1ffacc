/*
 * Shows top-level categories either as a list or as a three-column grid, with one of the two
 * visible at a time. On view creation it sets up the toolbar and finds both views. It gives the
 * grid a grid layout manager and a spacing decoration, then binds the title and presentation mode
 * to the view model. A title is stored even before the toolbar exists and is pushed to it once it
 * does.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Categories;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Category
{
    /// <summary>
    /// Hosted by MainViewModel in the given container and not added to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), 2131296508,
        addToBackStack: false)]
    [Register(nameof(TopCategoryFragment))]
    public class TopCategoryFragment : BaseFragment<TopCategoryViewModel>
    {
        private DefaultWhiteToolbar toolbar;
        private string title;
        private MvxListView listView;
        private MvxRecyclerView gridView;

        protected override int FragmentId => 2131493253;
        protected override bool HasBackButton => true;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                if(toolbar != null)
                {
                    toolbar.TitleText = value;
                }
            }
        }

        public ListPresentationMode ListPresentationMode
        {
            set
            {
                if(listView != null)
                {
                    // The view fields are null until OnViewCreated finds them, and any mode other
                    // than ListView or GridView hides both views.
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
            listView = View.FindViewById<MvxListView>(2131297207);
            gridView = View.FindViewById<MvxRecyclerView>(2131297206);
            // The column count is fixed at three here, unlike the subcategory grid, which takes it
            // from its view model.
            gridView.SetLayoutManager(new GridLayoutManager(Activity, 3));
            // The spacing is given as 8dp and converted to pixels for the current display before
            // the decoration receives it.
            gridView.AddItemDecoration(new SpacesItemDecoration(MeasurementConverter.ConvertDpToPixels(Context, 8f)));
            var bindingSet = this.CreateBindingSet<TopCategoryFragment, TopCategoryViewModel>();
            bindingSet.Bind(this).For(nameof(ListPresentationMode)).To(vm => vm.ListPresentationMode);
            bindingSet.Bind(this).For(x => x.Title).To(vm => vm.Title);
            bindingSet.Apply();
        }

        private void SetupToolbar()
        {
            // Same toolbar setup as the subcategory screen: back button from HasBackButton,
            // primary color and no list options.
            toolbar = (DefaultWhiteToolbar)View.FindViewById(2131297195);
            toolbar.HasBackButton = HasBackButton;
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
            toolbar.HasListOptions = false;
        }
    }
}
