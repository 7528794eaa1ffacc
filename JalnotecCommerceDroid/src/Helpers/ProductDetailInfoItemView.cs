using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The product's general-information row (name, numbers, brand and the image thumbnails).
    /// </summary>
    public class ProductDetailInfoItemView : MvxFrameControl
    {
        public ProductDetailInfoItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
