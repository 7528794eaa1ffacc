using Android.Content;
using Android.Util;
using Android.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Outlined button: text in the app's primary colour; the outline is the background its
    /// layout gives it.
    /// </summary>
    public class ThemedBorderedButton : Button
    {
        public ThemedBorderedButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
        }
    }
}
