/*
 * Image view that applies the app's primary colour as a colour filter on every draw. Drawables
 * from XML therefore follow the theme colour without per-use tinting. Every constructor, including
 * the one the runtime uses for existing Java objects, enables drawing so the override runs.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using AndroidX.AppCompat.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ThemedXmlImageView : AppCompatImageView
    {
        public ThemedXmlImageView(Context context) : base(context)
        {
            this.Initialize();
        }

        public ThemedXmlImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }

        public ThemedXmlImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Initialize();
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java instance. Initialize runs here too, so such
        /// wrappers are tinted as well.
        /// </summary>
        protected ThemedXmlImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.SetWillNotDraw(false);
        }
        
        protected override void OnDraw(Canvas canvas)
        {
            // The colour is read on each draw, so a later primary colour change takes effect at
            // the next redraw.
            this.SetColorFilter(AppColors.PrimaryColor.ToNativeColor());
            
            base.OnDraw(canvas);
        }
    }
}
