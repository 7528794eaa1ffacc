using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Saved-order row: a tap opens the order, the swipe reveals its action.
    /// </summary>
    public class SavedOrdersItemView : SwipeToClickListItemView
    {
        public SavedOrdersItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SavedOrdersItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        public SavedOrdersItemView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
