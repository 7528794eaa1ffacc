using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Product image that zooms in to twice its size on a tap and back out on the next tap.
    /// </summary>
    public class ZoomableImageView : ImageView
    {
        private const float ZoomedScale = 2f;

        private bool isZoomed;

        public ZoomableImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Click += this.ImageClick;
        }

        /// <summary>
        /// True while the image is shown at its normal size, so a swipe may turn the page.
        /// </summary>
        public bool IsImageIdle()
        {
            return !this.isZoomed;
        }

        private void ImageClick(object sender, EventArgs e)
        {
            this.isZoomed = !this.isZoomed;
            var scale = this.isZoomed ? ZoomedScale : 1f;
            this.ScaleX = scale;
            this.ScaleY = scale;
        }
    }
}
