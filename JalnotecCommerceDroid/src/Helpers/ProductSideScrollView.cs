using Android.Content;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Side-scrolling strip of products; its screen binds ItemsCount.
    /// </summary>
    public class ProductSideScrollView : SideScrollView
    {
        public ProductSideScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
