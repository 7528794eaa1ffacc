using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Leaves the same space, in pixels, on every side of each item of a recycler view.
    /// </summary>
    public class SpacesItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int space;

        public SpacesItemDecoration(int space)
        {
            this.space = space;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            outRect.Left = this.space;
            outRect.Right = this.space;
            outRect.Top = this.space;
            outRect.Bottom = this.space;
        }
    }
}
