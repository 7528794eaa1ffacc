using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Overlay over the camera picture while scanning, with a button to switch the torch; the
    /// screen does the switching when OnFlashButtonClicked is raised.
    /// </summary>
    public class ScannerView : FrameLayout
    {
        public ScannerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var flashButton = new ImageButton(context) { ContentDescription = "Flash" };
            flashButton.Click += (sender, e) => this.OnFlashButtonClicked?.Invoke(this, EventArgs.Empty);
            this.AddView(flashButton);
        }

        public event EventHandler OnFlashButtonClicked;
    }
}
