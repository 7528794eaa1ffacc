using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Row holding a product side-scroll strip, with a border line along its top that the
    /// screen shows or hides.
    /// </summary>
    public class ProductSideScrollViewWrapper : MvxFrameControl
    {
        public ProductSideScrollViewWrapper(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public void SetTopBorderHidden(bool hidden)
        {
            var topBorder = this.FindViewById(Resource.Id.top_border);
            if (topBorder != null)
            {
                topBorder.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
