// Stands in for MvvmCross's RecyclerView support (MvvmCross.DroidX.RecyclerView): a RecyclerView that keeps the items it is given.
using System;
using System.Collections;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace MvvmCross.DroidX.RecyclerView
{
    /// <summary>
    /// Keeps ItemsSource; no rows are made from it.
    /// </summary>
    public class MvxRecyclerView : global::AndroidX.RecyclerView.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected MvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public IEnumerable ItemsSource { get; set; }
    }
}
