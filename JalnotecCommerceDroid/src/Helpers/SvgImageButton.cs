/*
 * Image button that draws an SVG through SvgHelper each time ImagePath is assigned. The size comes
 * from ImageWidth and ImageHeight, each falling back to 32 when zero. When a tint list is set, its
 * alpha is lowered while the button is disabled.
 */
using System.Drawing;
using Android.Content;
using Android.Util;
using Color = Android.Graphics.Color;
using ColorEx = System.Drawing.Color;
using ImageButton = Android.Widget.ImageButton;
using ImageView = Android.Widget.ImageView;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class SvgImageButton : ImageButton
    {
        private const int IconDefaultSize = 32;
        private string imagePath;

        public SvgImageButton(Context context) : base(context)
        {
        }

        public SvgImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public string ImagePath
        {
            get => this.imagePath;
            // The size is read only at this moment, so ImageWidth and ImageHeight must be set
            // before ImagePath to take effect.
            set
            {
                this.imagePath = value;
                var height = this.ImageWidth == 0 ? IconDefaultSize : this.ImageWidth;
                var width = this.ImageHeight == 0 ? IconDefaultSize : this.ImageHeight;
                SvgHelper.LoadSvgIntoImageView(this.Context, this, this.Id, value, ColorEx.Empty, height, width);
                this.UpdateButtonColorIfNeeded();
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                this.UpdateButtonColorIfNeeded();
            }
        }

        private void UpdateButtonColorIfNeeded()
        {
            // Without a tint list there is no dimming, so a disabled button looks the same as an
            // enabled one.
            if (this.ImageTintList != null)
            {
                // Alpha runs from 0 to 255, so a disabled button keeps 75 of 255, about 29 percent
                // opacity.
                this.ImageTintList = this.ImageTintList.WithAlpha(Enabled ? 255 : 75);
            }
        }
    }
}
