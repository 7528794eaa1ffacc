/*
 * Holds the app's shared palette as public static, writable System.Drawing colors, plus a helper
 * that turns a color into the "#RRGGBB" text some views and markup expect. Because the fields are
 * not readonly, any code can reassign a color at run time, and every later reader sees the new
 * value. Fields inside the region are base UI colors grouped by use: stock levels, borders, gray
 * text, buttons, gradients and backgrounds.
 */
using System.Drawing;

namespace Jalnotec.Commerce.Core
{
    public static class AppColors
    {
        /// <summary>
        /// Builds the string from the red, green and blue bytes as two uppercase hex digits each,
        /// and drops alpha. For example, Color.FromArgb(0, 55, 255) gives "#0037FF".
        /// </summary>
        public static string ColorToHex(Color color)
        {
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Sits outside the base region and is not tied to PrimaryColor.
        /// </summary>
        public static Color OptiTextPrimaryColor = Color.FromArgb(8, 7, 54);

        #region Base Properties
        public static Color DefaultPrimaryColor = Color.FromArgb(0, 55, 255);
        /// <summary>
        /// Copied from DefaultPrimaryColor during type initialization. Color is a struct, so
        /// reassigning PrimaryColor later leaves DefaultPrimaryColor unchanged, and the default
        /// stays available for resetting.
        /// </summary>
        public static Color PrimaryColor = DefaultPrimaryColor;
        public static Color HeaderTextColor = Color.FromArgb(255, 255, 255);
        public static Color CursorColor = Color.FromArgb(127, 127, 127);
        public static Color DenyTextColor = Color.FromArgb(247, 99, 104);
        public static Color DividerColor = Color.FromArgb(199, 199, 199);

        public static Color ListBackgroundColor = Color.FromArgb(244, 244, 244);
        public static Color InStockColor = Color.FromArgb(51, 51, 51);
        public static Color LowStockColor = Color.FromArgb(208, 191, 0);
        public static Color OutOfStockColor = Color.FromArgb(255, 59, 48);
        public static Color QuantityPricingFirstBackgroundColor = Color.FromArgb(249, 249, 249);
        public static Color QuantityPricingSecondBackgroundColor = Color.FromArgb(255, 255, 255);

        public static Color DefaultBorderColor = Color.FromArgb(102, 102, 102);
        public static Color ListBorderColor = Color.FromArgb(228, 228, 228);

        public static Color DarkGrayTextColor = Color.FromArgb(51, 51, 51);
        public static Color MediumGrayTextColor = Color.FromArgb(102, 102, 102);
        public static Color LightGrayTextColor = Color.FromArgb(153, 153, 153);

        public static Color UnselectedTextColor = Color.FromArgb(102, 102, 102);
        public static Color SelectedTextColor = Color.FromArgb(153, 153, 153);
        public static Color HintTextColor = Color.FromArgb(153, 153, 153);

        /// <summary>
        /// Has the same value as OutOfStockColor and ButtonDeleteColor but is its own field, so
        /// changing one does not change the others.
        /// </summary>
        public static Color InvalidColor = Color.FromArgb(255, 59, 48);
        public static Color SuccessColor = Color.FromArgb(119, 188, 31);

        public static Color TextFieldBackgroundColor = Color.FromArgb(255, 255, 255);
        public static Color TextFieldBorderColor = Color.FromArgb(158, 158, 158);
        /// <summary>
        /// Starts at the same value as DefaultPrimaryColor but is set separately, so it does not
        /// follow later changes to PrimaryColor.
        /// </summary>
        public static Color TextFieldBorderShadowColor = Color.FromArgb(0, 55, 255);

        public static Color ButtonTextDisabledColor = Color.FromArgb(153, 153, 153);
        public static Color ButtonBackgroundDisabledColor = Color.FromArgb(246, 246, 246);
        public static Color ButtonBorderDisabledColor = Color.FromArgb(216, 216, 216);
        public static Color ButtonBorderColor = Color.FromArgb(153, 153, 153);

        public static Color ButtonAddColor = Color.FromArgb(29, 185, 84);
        public static Color ButtonDeleteColor = Color.FromArgb(255, 59, 48);
        public static Color ButtonLeaveColor = Color.FromArgb(208, 191, 0);
        public static Color ButtonRefreshColor = Color.FromArgb(207, 207, 207);
        public static Color ButtonEditColor = Color.FromArgb(3, 159, 56);

        public static Color NavIconUncheckedColor = Color.FromArgb(153, 153, 153);

        public static Color GradientFirstColor = Color.White;
        public static Color GradientSecondColor = Color.FromArgb(234, 234, 234);

        public static Color MessageBackgroundColor = Color.FromArgb(230, 229, 235);
        public static Color SpacerBackgroundColor = Color.FromArgb(245, 245, 245);
        public static Color TextDisabledColor = Color.FromArgb(112, 112, 112);
        #endregion
    }
}
