/*
 * Keeps the button's colours in step with its enabled state: the constructor and each set of
 * Enabled call ApplyColors, which reads the state back and picks either the primary pair or the
 * disabled pair of app colours.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Filled button in the app's primary colour; disabled, it takes the disabled colours.
    /// </summary>
    public class ThemedButton : Button
    {
        public ThemedButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.ApplyColors();
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                // The base setter runs first so that ApplyColors reads the new value, not the old
                // one.
                base.Enabled = value;
                this.ApplyColors();
            }
        }

        private void ApplyColors()
        {
            this.SetBackgroundColor((this.Enabled ? AppColors.PrimaryColor : AppColors.ButtonBackgroundDisabledColor).ToNativeColor());
            this.SetTextColor((this.Enabled ? AppColors.HeaderTextColor : AppColors.ButtonTextDisabledColor).ToNativeColor());
        }
    }
}
