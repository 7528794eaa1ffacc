/*
 * Marks fragments shown as bottom-navigation tabs; the tabbed presenter handles them and takes the
 * tab id from the request values.
 */
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Presenters
{
    public class BottomNavigationFragmentPresentationAttribute : MvxFragmentPresentationAttribute
    {
        public int TabActionId { get; set; }
    }
}
