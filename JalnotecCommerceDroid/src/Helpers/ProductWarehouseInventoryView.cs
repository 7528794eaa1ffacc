using Android.Content;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Pop-up panel over the current screen showing the stock of one product per warehouse.
    /// </summary>
    public class ProductWarehouseInventoryView : PopupPanelView
    {
        public ProductWarehouseInventoryView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
