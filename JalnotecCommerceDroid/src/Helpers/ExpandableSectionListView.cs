using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// List of collapsible sections (the checkout steps): a tap on a section raises
    /// DidExpandSectionHandler with its index, and the screen opens it.
    /// </summary>
    public class ExpandableSectionListView : MvxListView, AdapterView.IOnItemClickListener
    {
        public ExpandableSectionListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.OnItemClickListener = this;
        }

        public event EventHandler<int> DidExpandSectionHandler;

        /// <summary>
        /// The screen hosting the list; its sections use it to hide the keyboard.
        /// </summary>
        public Android.App.Activity Activity { get; set; }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            this.DidExpandSectionHandler?.Invoke(this, position);
        }
    }
}
