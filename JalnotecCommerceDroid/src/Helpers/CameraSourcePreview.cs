using Android.Content;
using Android.Gms.Vision;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Area showing the camera picture while a barcode is scanned.
    /// </summary>
    public class CameraSourcePreview : FrameLayout
    {
        public CameraSourcePreview(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Shows the preview area for the camera source; the caller starts the source itself.
        /// </summary>
        public void Start(CameraSource cameraSource)
        {
            this.Visibility = ViewStates.Visible;
        }
    }
}
