/*
 * Brand detail side-scroll section that binds a title, a shop-all button, a grid of items and an
 * item count to whichever of two selection view models becomes its DataContext. A product line
 * selection binds BrandProductLines with SelectProductLineCommand, and a category selection binds
 * BrandCategories with SelectBrandCommand. Both route IsLoading into the setter here. That setter
 * shows or fades the skeleton tapes and locks or unlocks touch on the horizontal scroll container,
 * but only while the attach flag from the window callbacks is set.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Util;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels.Brand;
using Jalnotec.Commerce.Core.ViewModels;
using Android.Views.Animations;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class BrandDetailSideScrollViewWrapper : MvxFrameControl
    {
        private bool isAttachedToWindow;

        public BrandDetailSideScrollViewWrapper(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public BrandDetailSideScrollViewWrapper(int templateId, Context context, IAttributeSet attrs) : base(templateId, context, attrs)
        {
            Initialize();
        }

        public BrandDetailSideScrollViewWrapper(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public void Initialize()
        {
            // Clearing first means a repeated call to this public method drops the bindings made
            // earlier. ExecutionChecker then registers a new set once the DataContext is
            // available.
            this.ClearAllBindings();
            this.DelayBind(ExecutionChecker);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            isAttachedToWindow = true;
        }

        protected override void OnDetachedFromWindow()
        {
            isAttachedToWindow = false;
            base.OnDetachedFromWindow();
        }

        public bool IsLoading
        {
            set
            {
                // Values set while the view is detached are dropped and not replayed when it
                // attaches.
                if (!isAttachedToWindow)
                {
                    return;
                }

                var tapeView = FindViewById(Resource.Id.skeleton_top_collectionView_tape);
                var titleTapeView = FindViewById(Resource.Id.skeleton_top_collectionView_title_tape);
                var sideScrollView = (CustomHorizontalScrollView)FindViewById(Resource.Id.sidescrollview_container);

                // Loading shows both skeleton tapes at full opacity and blocks touches on the
                // scroll container. When loading is done, one shared 250 ms fade starts on both
                // tapes and FillAfter holds them transparent, then touch is re-enabled.
                if (value)
                {
                    tapeView.Alpha = 1;
                    tapeView.Visibility = ViewStates.Visible;
                    titleTapeView.Alpha = 1;
                    titleTapeView.Visibility = ViewStates.Visible;
                    sideScrollView.IsTouchable = false;
                    return;
                }

                var animation = new AlphaAnimation(1f, 0f);
                animation.Duration = 250;
                animation.FillAfter = true;

                tapeView.StartAnimation(animation);
                titleTapeView.StartAnimation(animation);
                sideScrollView.IsTouchable = true;

            }
        }

        private void ExecutionChecker()
        {
            var itemsList = (MvxGridView)FindViewById(Resource.Id.sidescrollview_items);
            var title = (TextView)FindViewById(Resource.Id.productline_selector_title_view);
            var shopAllButton = (ThemedBorderedButton)FindViewById(Resource.Id.shop_all);
            var productSideScrollView = (ProductSideScrollView)FindViewById(Resource.Id.navigate_to_featured);

            // Binding is chosen by the runtime type of DataContext; any other type leaves the
            // section unbound.
            if (DataContext is BrandProductLineSelectionViewModel)
            {
                var set = this.CreateBindingSet<BrandDetailSideScrollViewWrapper, BrandProductLineSelectionViewModel>();

                set.Bind(this)
                    .For("IsLoading")
                    .To(vm => vm.IsLoading);

                set.Bind(title).To(vm => vm.Title);
                set.Bind(shopAllButton).For(v => v.Text).To(vm => vm.ShopAllButtonTitle);
                // Click is bound by name, so a tap on the button executes ShopAllCommand.
                set.Bind(shopAllButton).For("Click").To(vm => vm.ShopAllCommand);

                set.Bind(itemsList).For(v => v.ItemsSource).To(vm => vm.BrandProductLines);
                set.Bind(itemsList).For(v => v.ItemClick).To(vm => vm.SelectProductLineCommand);

                // ItemsCount is bound by name to the collection's Count, so the product
                // side-scroll view receives the number of product lines.
                set.Bind(productSideScrollView)
                    .For("ItemsCount")
                    .To(vm => vm.BrandProductLines.Count);

                set.Apply();
            }
            else if (DataContext is BrandCategorySelectionViewModel)
            {
                var set = this.CreateBindingSet<BrandDetailSideScrollViewWrapper, BrandCategorySelectionViewModel>();

                set.Bind(this)
                    .For("IsLoading")
                    .To(vm => vm.IsLoading);

                set.Bind(title).To(vm => vm.Title);

                set.Bind(shopAllButton).For(v => v.Text).To(vm => vm.ShopAllButtonTitle);
                set.Bind(shopAllButton).For("Click").To(vm => vm.ShopAllCommand);

                // This branch uses the same layout as the product line branch, but the grid lists
                // brand categories and item clicks go to SelectBrandCommand.
                set.Bind(itemsList).For(v => v.ItemsSource).To(vm => vm.BrandCategories);
                set.Bind(itemsList).For(v => v.ItemClick).To(vm => vm.SelectBrandCommand);

                set.Bind(productSideScrollView)
                    .For("ItemsCount")
                    .To(vm => vm.BrandCategories.Count);

                set.Apply();
            }
        }
    }
}
