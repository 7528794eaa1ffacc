/*
 * Image view on the MvvmCross SVG cached image base. Every constructor sets one retry and uses
 * "no_image.svg" as both the error and the loading placeholder. Image path assignments are then
 * filtered. Once ShouldUseSmallerErrorPlaceholder is on, the plain placeholder path becomes the
 * bordered variant. Otherwise a path for an ImageType that IsImage360 accepts is blanked out.
 */
using System;
using FFImageLoading.Cross;
using Jalnotec.Commerce.Core.Extensions;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using FFImageLoading.Svg.Platform;
using Android.OS;
using Android.Text;
using Object = Java.Lang.Object;
using FFImageLoading;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class CachedImageView : MvxSvgCachedImageView
    {
        private bool shouldUseSmallerErrorPlaceholder;

        public CachedImageView(Context context) : base(context)
        {
            this.Setup();
        }

        public CachedImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Setup();
        }

        public CachedImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.Setup();
        }

        /// <summary>
        /// Runs from every constructor, so each instance starts with these values even when
        /// inflated from XML.
        /// </summary>
        protected void Setup()
        {
            this.RetryCount = 1;
            this.ErrorPlaceholderImagePath = "no_image.svg";
            this.LoadingPlaceholderImagePath = "no_image.svg";
        }

        public string ImageType { get; set; }

        /// <summary>
        /// Declared with new, so it only hides the base property. The filtering happens only when
        /// the view is reached through a CachedImageView reference.
        /// </summary>
        public new string ImagePath
        {
            get => base.ImagePath;

            set
            {
                // The flag check comes first. With the flag on, "no_image.svg" becomes the
                // bordered path even for a 360 image type. Any other value falls through to the
                // type check.
                if (this.shouldUseSmallerErrorPlaceholder && value != null && value.Equals("no_image.svg"))
                {
                    base.ImagePath = "no_image_with_white_border.svg";
                }
                else if (this.ImageType.IsImage360())
                {
                    base.ImagePath = string.Empty;
                }
                else
                {
                    base.ImagePath = value;
                }
            }
        }


        /// <summary>
        /// Setting false only stores the flag. The placeholders and any path already rewritten keep
        /// the bordered variant.
        /// </summary>
        public bool ShouldUseSmallerErrorPlaceholder
        {
            get => this.shouldUseSmallerErrorPlaceholder;

            set
            {
                this.shouldUseSmallerErrorPlaceholder = value;
                if (value)
                {
                    var imagePath = "no_image_with_white_border.svg";
                    this.ErrorPlaceholderImagePath = imagePath;
                    this.LoadingPlaceholderImagePath = imagePath;
                    if (this.ImagePath != null && this.ImagePath.Equals("no_image.svg"))
                    {
                        // This goes back through the filtering setter above. The bordered value is
                        // not "no_image.svg", so it reaches the 360 check and is blanked if
                        // ImageType is a 360 type.
                        this.ImagePath = "no_image_with_white_border.svg";
                    }
                }
            }
        }
    }
}
