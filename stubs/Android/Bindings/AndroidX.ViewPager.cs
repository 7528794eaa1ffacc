// Stands in for the AndroidX ViewPager binding (Xamarin.AndroidX.ViewPager): AndroidX.ViewPager.Widget.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : Android.Views.ViewGroup
    {
        public ViewPager(Context context)
            : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public PagerAdapter Adapter { get; set; }

        /// <summary>
        /// Empty in this stub; the real ViewPager switches to that page.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
        }
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
    }
}
