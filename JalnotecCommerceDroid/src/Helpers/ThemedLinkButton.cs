using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Button drawn as a link: no background, text in the app's primary colour until the screen
    /// sets another.
    /// </summary>
    public class ThemedLinkButton : Button
    {
        public ThemedLinkButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.SetBackgroundColor(Color.Transparent);
            this.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
        }
    }
}
