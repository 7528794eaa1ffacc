using Android.Content;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Svg.Platform;
using MvvmCross.Plugin.Color.Platforms.Android;
using ColorEx = System.Drawing.Color;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public static class SvgHelper
    {
        /// <summary>
        /// Loads the SVG image of the app's compiled resources named by path into the image view,
        /// rendered at width by height dip, and tints it unless tintColor is Color.Empty. The
        /// image appears once loading succeeds. The context and the view id the callers pass are
        /// not needed for this.
        /// </summary>
        public static void LoadSvgIntoImageView(Context context, ImageView imageView, int viewId, string path, ColorEx tintColor, int height, int width)
        {
            ImageService.Instance.LoadCompiledResource(path)
                .Success(() =>
                {
                    if (!tintColor.IsEmpty)
                    {
                        imageView.SetColorFilter(tintColor.ToNativeColor());
                    }
                })
                .WithCustomDataResolver(new SvgDataResolver(width, height, useDipUnits: true))
                .Into(imageView);
        }
    }
}
