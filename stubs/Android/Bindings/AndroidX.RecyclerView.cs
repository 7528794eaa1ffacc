// Stands in for the AndroidX RecyclerView binding (Xamarin.AndroidX.RecyclerView): AndroidX.RecyclerView.Widget.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private LayoutManager layoutManager;

        public RecyclerView(Context context)
            : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual LayoutManager GetLayoutManager()
        {
            return this.layoutManager;
        }

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            this.layoutManager = layout;
        }

        /// <summary>
        /// Drops the decoration in this stub; AndroidX keeps it and calls GetItemOffsets while
        /// laying out items.
        /// </summary>
        public virtual void AddItemDecoration(ItemDecoration decor)
        {
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            protected ItemDecoration()
            {
            }

            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                this.ItemView = itemView;
            }

            public View ItemView { get; }
        }
    }

    public class GridLayoutManager : RecyclerView.LayoutManager
    {
        public GridLayoutManager(Context context, int spanCount)
        {
        }

        public int FindLastVisibleItemPosition()
        {
            // Always -1 here; AndroidX returns -1 only when no item is visible.
            return -1;
        }
    }
}
