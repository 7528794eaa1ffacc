using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Jalnotec.Commerce.Droid.UserControls;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The swipe row the list fragments cast to: ClickSwipeItemView's reveal-and-tap behaviour,
    /// which as a SwipeToListItemView is taken by list code that takes any swipe row.
    /// </summary>
    public class SwipeToClickListItemView : ClickSwipeItemView
    {
        public SwipeToClickListItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SwipeToClickListItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        public SwipeToClickListItemView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
