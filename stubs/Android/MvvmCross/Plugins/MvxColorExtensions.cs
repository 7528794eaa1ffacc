// Stands in for MvvmCross's Android colour plugin (MvvmCross.Plugin.Color.Platforms.Android): System.Drawing.Color to Android's Color.
namespace MvvmCross.Plugin.Color.Platforms.Android
{
    public static class MvxColorExtensions
    {
        public static global::Android.Graphics.Color ToNativeColor(this System.Drawing.Color color)
        {
            return new global::Android.Graphics.Color(color.ToArgb());
        }
    }
}
