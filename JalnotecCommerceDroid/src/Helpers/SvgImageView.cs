/*
 * Image view that picks a loader from the shape of the path it is given. Paths ending in ".svg" in
 * any case go to SvgHelper with TintColor and a size defaulting to 32. http or https addresses are
 * loaded as URLs through FFImageLoading, and anything else is loaded as a local file. Null or
 * empty paths are ignored.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Cross;
using FFImageLoading.Svg.Platform;
using FFImageLoading.Work;
using System.Drawing;
using Color = System.Drawing.Color;
using ColorEx = System.Drawing.Color;
using Android.Graphics.Drawables;
using Android.Graphics;
using MvvmCross.Converters;
using Android.Views;
using Android.Text;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class SvgImageView : ImageView
    {
        protected const int IconDefaultSize = 32;
        protected string imagePath;

        public SvgImageView(Context context) : base(context)
        {
        }

        public SvgImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SvgImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        /// <summary>
        /// Used only for SVG paths and read only when ImagePath is assigned.
        /// </summary>
        public ColorEx TintColor { get; set; }

        public string ImagePath
        {
            get => this.imagePath;

            set
            {
                // The early return keeps both the previous path and the displayed image.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                this.imagePath = value;

                // The SVG test runs before the URL test, so a web address ending in ".SVG" is
                // handed to SvgHelper rather than FFImageLoading.
                if (this.imagePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    // As with the tint, ImageWidth and ImageHeight must be set before ImagePath,
                    // since they are read only here.
                    var height = this.ImageWidth == 0 ? IconDefaultSize : this.ImageWidth;
                    var width = this.ImageHeight == 0 ? IconDefaultSize : this.ImageHeight;
                    SvgHelper.LoadSvgIntoImageView(this.Context, this, this.Id, value, this.TintColor, height, width);
                }
                else if (this.imagePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                         this.imagePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // Retry(3, 200) allows three further attempts 200 ms apart. CacheType.All lets
                    // the result come from the memory or disk cache.
                    ImageService.Instance
                        .LoadUrl(this.imagePath)
                        .WithPriority(LoadingPriority.High)
                        .Retry(3, 200)
                        .WithCache(CacheType.All)
                        .Into(this);
                }
                else
                {
                    ImageService.Instance
                        .LoadFile(this.imagePath)
                        .WithPriority(LoadingPriority.High)
                        .Retry(3, 200)
                        .WithCache(CacheType.All)
                        .Into(this);
                }
            }
        }
    }
}
