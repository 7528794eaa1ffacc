/*
 * Displays a product's images in a swipeable pager with dot indicators. Bindings set in OnCreate
 * push the view model's image list and initial index into ProductImages and SelectedImageIndex.
 * Setting the list rebuilds the pager adapter and the dot count. Setting the index moves the pager
 * only when the current adapter already has that page. The nested adapter builds one image
 * fragment per view model and records it by position so it can be fetched later.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(
        Label = "ProductImageGalleryActivity",
        MainLauncher = false,
        NoHistory = true,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
        Theme = "@style/AppTheme")]
    public class ProductImageGalleryActivity : BaseActivity<ProductImageGalleryViewModel>
    {
        private List<ProductImageViewModel> productImages;
        private int selectedImageIndex;

        public List<ProductImageViewModel> ProductImages
        {
            get => productImages;
            set
            {
                productImages = value;
                // SetupViewPager returns early when the pager is not found or the list is null, so
                // in that case no adapter is attached.
                this.SetupViewPager();
            }
        }
        public int SelectedImageIndex
        {
            get => selectedImageIndex;
            set
            {
                selectedImageIndex = value;

                var viewPager = (ViewPager)FindViewById(Resource.Id.vpMediaGallery);
                var selectedPageIndex = selectedImageIndex;

                // With no adapter, Count is null and the comparison is false, so the index is
                // stored but the pager does not move. For example, index 3 with 3 images fails 3 <
                // 3 and is ignored.
                if (selectedPageIndex < viewPager.Adapter?.Count)
                {
                    // Passing false turns off the scroll animation, so the pager jumps straight to
                    // the page.
                    viewPager.SetCurrentItem(selectedImageIndex, false);
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ProductImageGalleryView);

            var bindingSet = this.CreateBindingSet<ProductImageGalleryActivity, ProductImageGalleryViewModel>();

            bindingSet
                .Bind(this)
                .For(x => x.ProductImages)
                .To(vm => vm.ProductImages);

            // The initial index may arrive before or after the list. It only moves the pager if an
            // adapter with enough pages is already in place.
            bindingSet
                .Bind(this)
                .For(x => x.SelectedImageIndex)
                .To(vm => vm.InitiallySelectedImageIndex);

            var dotsTabLayout = (DotsTabLayout)FindViewById(Resource.Id.dtDotsTab);

            // The dots show or hide with HasMultipleImages through the Visibility converter.
            bindingSet.Bind(dotsTabLayout).For(s => s.Visibility)
                .To(vm => vm.HasMultipleImages)
                .WithConversion("Visibility", null);

            bindingSet.Apply();
        }

        private void SetupViewPager()
        {
            var viewPager = (ViewPager)FindViewById(Resource.Id.vpMediaGallery);

            if (viewPager == null || ProductImages == null)
            {
                return;
            }

            // Every list assignment creates a new adapter that replaces the previous one. The
            // adapter keeps a reference to this list, not a copy.
            var productImageViewPagerFragmentAdapter = new ProductImageViewPagerFragmentAdapter(this, SupportFragmentManager, productImages);
            viewPager.Adapter = productImageViewPagerFragmentAdapter;

            var dotsTabLayout = (DotsTabLayout)FindViewById(Resource.Id.dtDotsTab);
            // The dot count comes from the list size and is set before the dots are linked to the
            // pager.
            dotsTabLayout.TabsCount = productImages.Count;
            dotsTabLayout.SetupWithViewPager(viewPager);
        }

        public class ProductImageViewPagerFragmentAdapter : FragmentPagerAdapter
        {
            /// <summary>
            /// Count reads the list on every call, so it tracks the list this adapter was given.
            /// </summary>
            public override int Count => this.fragmentViewModels.Count;

            /// <summary>
            /// Holds the last fragment created for each position. An entry is replaced whenever
            /// GetItem runs again for that position.
            /// </summary>
            private readonly Dictionary<int, MvxFragment> fragmentsMap = new Dictionary<int, MvxFragment>();
            private readonly List<ProductImageViewModel> fragmentViewModels;
            private readonly Context context;

            public ProductImageViewPagerFragmentAdapter(Context context, FragmentManager fragmentManager, List<ProductImageViewModel> fragmentViewModels) : base(fragmentManager)
            {
                this.fragmentViewModels = fragmentViewModels;
                this.context = context;
            }

            public override Fragment GetItem(int position)
            {
                // The fragment is created by its short type name, and its data context is set to
                // the image view model at the same position.
                var fragment = (MvxFragment)Fragment.Instantiate(this.context, nameof(Fragments.Product.ProductImageFragment));
                fragment.DataContext = this.fragmentViewModels[position];
                // The entry is removed before Add because Add alone throws on a duplicate key;
                // together the two steps replace the earlier fragment.
                if (this.fragmentsMap.ContainsKey(position))
                {
                    this.fragmentsMap.Remove(position);
                }

                this.fragmentsMap.Add(position, fragment);

                return fragment;
            }

            public MvxFragment GetFragment(int position)
            {
                // Returns null for any position GetItem has not built yet.
                return this.fragmentsMap.GetValueOrDefault(position, null);
            }
        }
    }
}
