using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The quick-order scanner overlay: the torch button plus a search field. Entering the field
    /// raises OnEnterSearchEditText, so the screen can stop scanning and let the user type.
    /// </summary>
    public class QuickScannerView : ScannerView
    {
        public QuickScannerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var searchEditText = new EditText(context);
            searchEditText.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    this.OnEnterSearchEditText?.Invoke(this, EventArgs.Empty);
                }
            };
            this.AddView(searchEditText);
        }

        public event EventHandler OnEnterSearchEditText;
    }
}
