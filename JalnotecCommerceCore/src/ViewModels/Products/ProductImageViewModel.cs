/*
 * Wraps one product image so that a gallery view can bind to it, and raises a change notification
 * whenever the image is replaced.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductImageViewModel : MvxViewModel
    {
        private ProductImage productImage;

        public ProductImage ProductImage
        {
            get
            {
                return productImage;
            }
            set
            {
                productImage = value;
                RaisePropertyChanged(() => ProductImage);
            }
        }
    }
}
