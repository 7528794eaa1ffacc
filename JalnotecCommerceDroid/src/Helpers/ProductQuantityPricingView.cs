using System;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Pop-up panel over the current screen showing a product's quantity price breaks; its
    /// layout binds to the DataContext. A tap on the panel closes it.
    /// </summary>
    public class ProductQuantityPricingView : MvxFrameControl
    {
        public ProductQuantityPricingView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Click += this.PanelClick;
        }

        /// <summary>
        /// Lays the panel over rootView, which must be a view group.
        /// </summary>
        public void Show(View rootView)
        {
            ((ViewGroup)rootView).AddView(this);
            this.Visibility = ViewStates.Visible;
        }

        private void PanelClick(object sender, EventArgs e)
        {
            if (this.Parent is ViewGroup parent)
            {
                parent.RemoveView(this);
            }
        }
    }
}
