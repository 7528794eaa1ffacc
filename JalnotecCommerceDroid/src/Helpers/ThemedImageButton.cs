/*
 * Image button that tints its image with the app's primary colour. The colour is applied just
 * before every draw, so a change to AppColors.PrimaryColor appears on the next redraw.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using AndroidX.AppCompat.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ThemedImageButton : AppCompatImageButton
    {
        public ThemedImageButton(Context context) : base(context)
        {
            this.Initialize();
        }

        public ThemedImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }
        
        private void Initialize()
        {
            // Forces OnDraw to run so the tint step below is reached.
            this.SetWillNotDraw(false);
        }
        
        protected override void OnDraw(Canvas canvas)
        {
            // The filter is set before the base draws, so this frame already uses the current
            // colour.
            this.SetColorFilter(AppColors.PrimaryColor.ToNativeColor());
            
            base.OnDraw(canvas);
        }
    }
}
