/*
 * Converts between pixels and density-independent pixels using the display density, truncating
 * toward zero; for example, at density 2.0, 30 px becomes 15 dp and 3 px becomes 1 dp. Without
 * display metrics the value is only truncated.
 */
using Android.Content;

namespace Jalnotec.Commerce.Droid.Utilities
{
    public class MeasurementConverter
    {
        public static int ConvertPixelsToDp(Context context, float pixelValue)
        {
            if (context.Resources?.DisplayMetrics == null)
                return (int)pixelValue;

            var dp = (int)(pixelValue / context.Resources.DisplayMetrics.Density);
            return dp;
        }

        public static int ConvertDpToPixels(Context context, float dpValue)
        {
            if (context.Resources?.DisplayMetrics == null)
                return (int)dpValue;

            var px = (int)(dpValue * context.Resources.DisplayMetrics.Density);
            return px;
        }
    }
}
