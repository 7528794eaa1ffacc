/*
 * Extends MvvmCross fragment presentation with a title, which its only constructor requires, plus
 * an optional host tag and a flag for showing a back button.
 */
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Presenters
{
    public class MvxFragmentPresentationExtendedAttribute : MvxFragmentPresentationAttribute, IFragmentPresentationAttributeExtention
    {
        public MvxFragmentPresentationExtendedAttribute(string title)
        {
            this.Title = title;
        }

        public string FragmentHostTag { get; set; }
        public string Title { get; set; }
        
        public bool ShowBackButton { get; set; }
    }
}
