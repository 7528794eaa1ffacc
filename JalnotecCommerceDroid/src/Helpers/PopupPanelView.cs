using System;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Pop-up panel over the current screen; its layout binds to the DataContext. A tap on the
    /// panel closes it.
    /// </summary>
    public abstract class PopupPanelView : MvxFrameControl
    {
        protected PopupPanelView(Context context, IAttributeSet attrs)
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

        public void Hide()
        {
            if (this.Parent is ViewGroup parent)
            {
                parent.RemoveView(this);
            }
        }

        private void PanelClick(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
