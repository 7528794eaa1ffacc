using Android.Content;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Pop-up panel over the current screen showing the price breaks of one quote line.
    /// </summary>
    public class QuoteLinePricingView : PopupPanelView
    {
        public QuoteLinePricingView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
