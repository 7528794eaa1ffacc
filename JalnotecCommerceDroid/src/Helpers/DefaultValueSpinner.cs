using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Drop-down list that reports the position the user picks as OnItemPositionSelected.
    /// </summary>
    public class DefaultValueSpinner : Spinner
    {
        public DefaultValueSpinner(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.ItemSelected += (sender, e) => this.OnItemPositionSelected?.Invoke(this, e.Position);
        }

        public event EventHandler<int> OnItemPositionSelected;
    }
}
