using Google.Android.Material.BottomNavigation;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public static class BottomNavigationViewHelper
    {
        /// <summary>
        /// Makes every tab show its label all the time, so with four tabs none is shifted or
        /// loses its title.
        /// </summary>
        public static void DisableShiftMode(BottomNavigationView view)
        {
            view.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
        }
    }
}
