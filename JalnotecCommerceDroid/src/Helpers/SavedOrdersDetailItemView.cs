using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Line row of a saved order: the swipe reveals the line's action.
    /// </summary>
    public class SavedOrdersDetailItemView : SwipeToClickListItemView
    {
        public SavedOrdersDetailItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SavedOrdersDetailItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        public SavedOrdersDetailItemView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
