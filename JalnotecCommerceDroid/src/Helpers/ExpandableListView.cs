using System.Collections.Generic;
using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Bound list of rows that can grow and shrink (the product detail sections). It remembers
    /// the height of every row it has shown, so it can tell how far it is scrolled in pixels.
    /// </summary>
    public class ExpandableListView : MvxListView
    {
        private readonly Dictionary<int, int> rowHeights = new Dictionary<int, int>();

        public ExpandableListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Call after setting the adapter: the heights of the old rows are forgotten.
        /// </summary>
        public void Initialize()
        {
            this.rowHeights.Clear();
        }

        /// <summary>
        /// Forgets the row heights, e.g. when the rows are cleared.
        /// </summary>
        public void ResetLayout()
        {
            this.rowHeights.Clear();
        }

        /// <summary>
        /// Records the heights of the rows on screen now.
        /// </summary>
        public void EnsureCurrentScrollCalculate()
        {
            for (var i = 0; i < this.ChildCount; i++)
            {
                this.rowHeights[this.FirstVisiblePosition + i] = this.GetChildAt(i).Height;
            }
        }

        /// <summary>
        /// Pixels scrolled from the top: the heights of the rows above the first one on screen
        /// (as far as they were seen) plus the part of that row above the list's top edge.
        /// </summary>
        public int CurrentScrollY()
        {
            this.EnsureCurrentScrollCalculate();

            var scrollY = this.ChildCount > 0 ? -this.GetChildAt(0).Top : 0;
            for (var position = 0; position < this.FirstVisiblePosition; position++)
            {
                if (this.rowHeights.TryGetValue(position, out var height))
                {
                    scrollY += height;
                }
            }

            return scrollY;
        }
    }
}
