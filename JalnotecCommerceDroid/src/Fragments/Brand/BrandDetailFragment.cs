/*
 * Shows a brand's detail screen as one MvvmCross list whose rows take their layout from the type
 * of view model each row wraps. When the view is created, the fragment first sets up the toolbar
 * and binds its title. It then attaches a custom adapter to the list and binds the adapter's items
 * to the view model's DataSource through the "ListViewGroup" converter. The adapter unwraps each
 * FlatListCellViewModel and inflates the layout that matches the inner view model, with an
 * end-of-list layout for anything it does not recognise.
 */
using Android.Runtime;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Jalnotec.Commerce.Core.ViewModels.Brand;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using Android.Content;
using Jalnotec.Commerce.Core;
using MvvmCross.Platforms.Android.Binding.Views;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels;

namespace Jalnotec.Commerce.Droid.Fragments.Brand
{
    [MvxFragmentPresentation(
    FragmentContentId = Resource.Id.content_frame,
    AddToBackStack = false,
    IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.BrandDetailFragment")]
    public class BrandDetailFragment : BaseFragment<BrandDetailViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_brandDetail;
        protected override bool HasBackButton => true;
        protected override ImageButton OverflowMenuButton => Activity.FindViewById<ImageButton>(Resource.Id.actionbar_btnMenuOverflow);

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();

            var listView = View?.FindViewById<MvxListView>(Resource.Id.brand_detail_list);

            // The adapter is created and attached before the binding set runs, so the ItemsSource
            // binding below targets this same instance.
            BrandDetailAdapter adapter = new BrandDetailAdapter(Activity, BindingContext as IMvxAndroidBindingContext);
            listView.Adapter = adapter;

            var bindSet = this.CreateBindingSet<BrandDetailFragment, BrandDetailViewModel>();
            // GetBindableView casts each item to FlatListCellViewModel, so the converter's output
            // must hold such cells; any other item falls through to the end-of-list layout with a
            // null data context.
            bindSet.Bind(adapter).For(item => item.ItemsSource).To(vm => vm.DataSource).WithConversion("ListViewGroup");
            bindSet.Apply();
        }

        private void SetupToolbar()
        {
            var toolbar = View.FindViewById<DefaultWhiteToolbar>(Resource.Id.toolbar);
            toolbar.HasBackButton = HasBackButton;
            toolbar.PrimaryColor = Jalnotec.Commerce.Core.AppColors.PrimaryColor.ToNativeColor();
            toolbar.HasListOptions = false;
            var bindingSet = this.CreateBindingSet<BrandDetailFragment, BrandDetailViewModel>();
            // The title is bound by the string name "TitleText", which is resolved at runtime, so
            // renaming that toolbar property only fails when the binding is applied.
            bindingSet.Bind(toolbar).For("TitleText").To(vm => vm.Title);

            bindingSet.Apply();
        }

        class BrandDetailAdapter : MvxAdapter
        {
            public BrandDetailAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            /// <summary>
            /// templateId is ignored, and each branch passes its own layout. Matched rows get the
            /// inner view model as their data context, not the cell, so those layouts bind straight
            /// to it. For example, a cell wrapping a ProductSelectionViewModel gets the
            /// featured-product layout with its top border shown.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                var cell = dataContext as FlatListCellViewModel;
                MvxFrameControl itemView = null;
                if (cell?.ViewModel != null)
                {
                    if (cell.ViewModel is BrandDetailGeneralInfoViewModel)
                    {
                        itemView = (MvxFrameControl)base.GetBindableView(convertView, cell.ViewModel, parent, Resource.Layout.brand_detail_general_info);
                    }
                    else if (cell.ViewModel is ProductSelectionViewModel)
                    {
                        // The root of this layout must be a ProductSideScrollViewWrapper, or the
                        // cast throws InvalidCastException.
                        itemView = (ProductSideScrollViewWrapper)base.GetBindableView(convertView, cell.ViewModel, parent, Resource.Layout.brand_detail_featured_product_info);
                        ((ProductSideScrollViewWrapper)itemView).SetTopBorderHidden(false);
                    }
                    else if (cell.ViewModel is BrandCategorySelectionViewModel || cell.ViewModel is BrandProductLineSelectionViewModel)
                    {
                        itemView = (BrandDetailSideScrollViewWrapper)base.GetBindableView(convertView, cell.ViewModel, parent, Resource.Layout.brand_detail_category_production_line_view);
                    }
                }

                // The fallback covers three cases: a null cell, a cell with no inner view model,
                // and an inner view model of a type not listed above. It binds the cell itself,
                // which may be null.
                if (itemView == null)
                {
                    itemView = (MvxFrameControl)base.GetBindableView(convertView, cell, parent, Resource.Layout.brand_detail_list_itemt_end);
                }

                return itemView;
            }
        }
    }
}
