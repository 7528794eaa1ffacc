using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The brand list: one row per section, each row a BrandListSectionView that is as tall as
    /// its brands.
    /// </summary>
    public class ExpandableBrandListView : MvxListView
    {
        public ExpandableBrandListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
