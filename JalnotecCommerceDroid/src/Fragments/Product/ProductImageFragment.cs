/*
 * Hosts the product image screen as an MvvmCross fragment bound to ProductImageViewModel,
 * inflating its layout through FragmentId with no back button. It also lets callers ask whether
 * the zoomable image in that layout is at rest.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Fragments.Product
{
    [MvxFragmentPresentation]
    [Register(nameof(ProductImageFragment))]
    public class ProductImageFragment : BaseFragment<ProductImageViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_product_image;
        protected override bool HasBackButton => false;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        /// <summary>
        /// Returns false when the fragment has no view yet or the layout holds no productImage
        /// view. Otherwise it returns the image view's own idle check.
        /// </summary>
        public bool IsImageIdle()
        {
            var imageView = (ZoomableImageView) (View?.FindViewById(Resource.Id.productImage));
            return imageView != null && imageView.IsImageIdle();
        }
    }
}
