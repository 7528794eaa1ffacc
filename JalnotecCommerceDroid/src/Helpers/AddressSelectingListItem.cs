/*
 * A LinearLayout list row that marks itself as selected by making a child text view bold or
 * normal, so the choice shows only through that text's style.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class AddressSelectingListItem : LinearLayout
    {
        public AddressSelectingListItem(Context context) : base(context)
        {
        }

        public AddressSelectingListItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AddressSelectingListItem(Context context, IAttributeSet attrs, Int32 defStyle) : base(context, attrs, defStyle)
        {
        }
        
        /// <summary>
        /// The value is applied but never stored, so this property cannot be read back.
        /// </summary>
        public Boolean IsSelected
        {
            set
            {
                var textView = (TextView)FindViewById(Resource.Id.textViewShippingAddress);
                // A row whose layout lacks that child ignores the setting rather than failing.
                if (textView != null)
                    textView.SetTypeface(null, (value ? TypefaceStyle.Bold : TypefaceStyle.Normal));
            }
        }
    }
}
