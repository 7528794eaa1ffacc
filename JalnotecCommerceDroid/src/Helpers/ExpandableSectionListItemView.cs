using Android.Content;
using Android.Util;
using Jalnotec.Commerce.Droid.Fragments.Checkout;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// One collapsible section of an ExpandableSectionListView; it holds the section's content
    /// and takes the height the content reports.
    /// </summary>
    public class ExpandableSectionListItemView : MvxFrameControl
    {
        public ExpandableSectionListItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Called by the section content after it has measured itself (its ContentHeight).
        /// </summary>
        public void UpdateHeight()
        {
            var section = ViewHelper.GetViewByType(this, typeof(CheckoutSectionBaseFrameControl)) as CheckoutSectionBaseFrameControl;
            var layoutParams = this.LayoutParameters;
            if (section == null || layoutParams == null)
            {
                return;
            }

            layoutParams.Height = section.ContentHeight;
            this.LayoutParameters = layoutParams;
        }
    }
}
