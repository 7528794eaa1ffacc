/*
 * Shows a view model's subcategories either as a list or as a grid, with one of the two visible at
 * a time. On view creation it finds the toolbar and both views and computes a fixed cell size from
 * the screen width and the view model's column count. It then installs a grid adapter that forces
 * that size on every cell and binds the title, presentation mode and category count. Each count
 * change sets explicit heights on both views so they are as tall as their content. The cell size
 * must exist before the bindings apply, because the count setter uses it.
 */
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Categories;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Java.Lang;
using Android.Widget;
using Android.Content;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Fragments.Category
{
    /// <summary>
    /// Shown inside the given content container, neither added to the back stack nor kept cached.
    /// </summary>
    [MvxFragmentPresentation(
        FragmentContentId = 2131296508,
        AddToBackStack = false,
        IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.SubcategoryFragment")]
    public class SubcategoryFragment : BaseFragment<SubcategoryViewModel>
    {
        private MvxListView listView;
        private MvxGridView gridView;
        /// <summary>
        /// Spacing in dp, used both between and around grid columns and between and around grid
        /// rows.
        /// </summary>
        private const float VerticalSpacingDp = 16f;
        /// <summary>
        /// Cell width divided by cell height, so cells come out about 1.5 times taller than wide.
        /// </summary>
        private const float CellRatio = 0.67f;
        private Point itemSize;
        private string title;
        private int subcategoriesCount;
        private DefaultWhiteToolbar toolbar;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                // The toolbar is null until SetupToolbar runs, so earlier values are kept only in
                // the field.
                if(toolbar != null)
                {
                    toolbar.TitleText = value;
                }
            }
        }

        public int SubcategoriesCount
        {
            get => subcategoriesCount;
            set
            {
                subcategoriesCount = value;
                // Both heights are recalculated on every change, and a count of zero leaves the
                // current heights untouched.
                CalculateGridViewHeight();
                CalculateListViewHeight();
            }
        }

        public ListPresentationMode ListPresentationMode
        {
            set
            {
                if (listView != null)
                {
                    // Any mode other than ListView or GridView hides both views.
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
            listView = View.FindViewById<MvxListView>(2131297134);
            gridView = View.FindViewById<MvxGridView>(2131297133);
            // Must run before the adapter is created and before the bindings apply, since both the
            // adapter and the grid height use itemSize.
            CalculateGridViewItemSize();
            gridView.Adapter = new SubcategoryGridAdapter(Activity, itemSize, (IMvxAndroidBindingContext)BindingContext);
            gridView.SetBackgroundColor(Color.White);
            
            var bindingSet = this.CreateBindingSet<SubcategoryFragment, SubcategoryViewModel>();
            bindingSet.Bind(this).For(nameof(ListPresentationMode)).To(vm => vm.ListPresentationMode);
            bindingSet.Bind(this).For(nameof(Title)).To(vm => vm.Title);
            bindingSet.Bind(this).For(nameof(SubcategoriesCount))
                .To(vm => vm.Categories.Count);
            bindingSet.Apply();
        }

        private void SetupToolbar()
        {
            toolbar = (DefaultWhiteToolbar)View.FindViewById(2131297195);
            toolbar.HasBackButton = HasBackButton;
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
            toolbar.HasListOptions = false;
        }

        private void CalculateGridViewItemSize()
        {
            var activity = Activity;
            var vm = ViewModel;
            var realWidthDp =
                MeasurementConverter.ConvertPixelsToDp(activity, activity.Resources.DisplayMetrics.WidthPixels);
            // Example: a 360dp wide screen with 2 columns gives floor((360 - 3 * 16) / 2) = 156dp
            // wide cells and floor(156 / 0.67) = 232dp tall cells. The extra column slot accounts
            // for spacing on both outer edges.
            var columnNumber = vm.ColumnNumber;
            var cellWidthDp =
                System.Math.Floor((realWidthDp - (columnNumber + 1 /* for spacing */) * VerticalSpacingDp) /
                                  columnNumber);
            var cellHeightDp = (int)System.Math.Floor(cellWidthDp / CellRatio);
            itemSize = new Point(MeasurementConverter.ConvertDpToPixels(activity, (int)cellWidthDp),
                           MeasurementConverter.ConvertDpToPixels(activity, cellHeightDp));
        }

        private void CalculateGridViewHeight()
        {
            if(SubcategoriesCount == 0)
            {
                return;
            }

            var columnNumber = ViewModel.ColumnNumber;
            var resultVerticalSpacing = MeasurementConverter.ConvertDpToPixels(Context, VerticalSpacingDp);
            // Rounds up to whole rows: 5 items in 2 columns give 2 + 1 = 3 rows. The height is
            // then 3 cell heights plus 4 spacings, one above, one below and one between each pair
            // of rows.
            var rowCount = SubcategoriesCount / columnNumber +
                           (SubcategoriesCount % columnNumber == 0 ? 0 : 1);
            var height = (int)System.Math.Ceiling(rowCount * (double)itemSize.Y + (rowCount + 1) * resultVerticalSpacing);
            
            var layoutParams = gridView.LayoutParameters;
            layoutParams.Height = height;
            gridView.LayoutParameters = layoutParams;
        }

        private void CalculateListViewHeight()
        {
            if (SubcategoriesCount == 0 || listView == null)
            {
                return;
            }

            // Measures only the first row with unspecified size constraints and multiplies by the
            // count, so the result assumes every row is equally tall. With no adapter or no view,
            // nothing changes.
            var itemView = listView.Adapter?.GetView(0, null, listView);
            if (itemView != null)
            {
                itemView.Measure(0, 0);
                var resultHeight = SubcategoriesCount * itemView.MeasuredHeight;

                var layoutParams = listView.LayoutParameters;
                layoutParams.Height = resultHeight;
                listView.LayoutParameters = layoutParams;
            }
        }

        protected override int FragmentId => 2131493219;

        protected override bool HasBackButton => true;
        
        private class SubcategoryGridAdapter : MvxAdapter
        {
            private readonly Point itemSize;

            public SubcategoryGridAdapter(Context context, Point itemSize, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.itemSize = itemSize;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // The base inflates a new cell or rebinds a recycled one to this item; either way the
                // frame is resized.
                convertView = base.GetBindableView(convertView, dataContext, parent, templateId);

                // Width and height come from the size computed in CalculateGridViewItemSize,
                // overriding whatever the layout declares for this frame.
                var frame = convertView.FindViewById<LinearLayout>(2131297135);
                var layoutParams = frame.LayoutParameters;
                layoutParams.Width = itemSize.X;
                layoutParams.Height = itemSize.Y;
                frame.LayoutParameters = layoutParams;

                return convertView;
            }
        }
    }
}
