/*
 * Extends FFImageLoading's cached image view so that its height is measured under the same
 * constraint as its width; the constructors only forward to the base.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class SquareWidthImageView : FFImageLoading.Views.CachedImageView
    {
        public SquareWidthImageView(Context context)
            : base(context)
        {
        }

        public SquareWidthImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SquareWidthImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The width spec is passed for both dimensions, so the parent's height constraint is
            // ignored; e.g. an exact 200px width spec also fixes the height at 200px.
            base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
        }
    }
}
