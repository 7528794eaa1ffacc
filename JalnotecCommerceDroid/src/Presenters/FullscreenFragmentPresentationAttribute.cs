/*
 * Marks fragments that the tabbed presenter shows fullscreen, in an overlay above the tab content.
 */
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Presenters
{
    public class FullscreenFragmentPresentationAttribute : MvxFragmentPresentationAttribute
    {
    }
}
