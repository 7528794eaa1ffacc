using Android.Content;
using Android.Util;
using Color = Android.Graphics.Color;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The screen header on a white background.
    /// </summary>
    public class DefaultWhiteToolbar : DefaultToolbar
    {
        public DefaultWhiteToolbar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.SetBackgroundColor(Color.White);
        }
    }
}
