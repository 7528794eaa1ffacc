/*
 * Extends LinearLayout with no behaviour of its own; the three constructors only forward the
 * context, XML attributes and default style to the base class, so it can be built from code or
 * inflated from layouts.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ActionSectionGridViewItem : LinearLayout
    {
        public ActionSectionGridViewItem(Context context)
            : base(context)
        {
        }

        public ActionSectionGridViewItem(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ActionSectionGridViewItem(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }
    }
}
