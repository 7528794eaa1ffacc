using Android.App;
using Android.Content;
using Color = Android.Graphics.Color;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public static class AlertDialogHelper
    {
        /// <summary>
        /// Gives the dialog's buttons the color. Call it after Show, when the buttons exist; a
        /// button the dialog does not have is skipped.
        /// </summary>
        public static void SetColor(this AlertDialog dialog, Color color)
        {
            foreach (var buttonType in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
            {
                dialog.GetButton((int)buttonType)?.SetTextColor(color);
            }
        }
    }
}
