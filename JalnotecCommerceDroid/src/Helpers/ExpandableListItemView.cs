using System;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Row whose content (expandable_content) opens and closes on a tap; each toggle raises
    /// OnItemToggle with whether the row is now open.
    /// </summary>
    public class ExpandableListItemView : MvxFrameControl
    {
        private bool isExpanded;

        public ExpandableListItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Click += this.RowClick;
        }

        public event EventHandler<bool> OnItemToggle;

        private void RowClick(object sender, EventArgs e)
        {
            this.isExpanded = !this.isExpanded;
            var content = this.FindViewById(Resource.Id.expandable_content);
            if (content != null)
            {
                content.Visibility = this.isExpanded ? ViewStates.Visible : ViewStates.Gone;
            }

            this.OnItemToggle?.Invoke(this, this.isExpanded);
        }
    }
}
