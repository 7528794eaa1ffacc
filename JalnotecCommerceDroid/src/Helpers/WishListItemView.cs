using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Swipeable wish-list row; the revealed side holds delete, leave and add-to-cart action
    /// frames, each raising its own event with this view as sender and null args.
    /// </summary>
    public class WishListItemView : SwipeToClickListItemView
    {
        public WishListItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public WishListItemView(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
        }

        public WishListItemView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler OnDeleteActionClickEvent;

        public event EventHandler OnLeaveActionClickEvent;

        public event EventHandler OnAddToCartActionClickEvent;

        /// <summary>
        /// Action frames are looked up after inflation, when the children exist; a row layout
        /// without one of them simply lacks that action.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            if (this.FindViewById(Resource.Id.wishlist_delete_action_frame) is FrameLayout deleteActionView)
            {
                deleteActionView.SetBackgroundColor(AppColors.ButtonDeleteColor.ToNativeColor());
                deleteActionView.Click += (sender, e) => this.OnDeleteActionClickEvent?.Invoke(this, null);
            }

            if (this.FindViewById(Resource.Id.wishlist_leave_action_frame) is FrameLayout leaveActionView)
            {
                leaveActionView.SetBackgroundColor(AppColors.ButtonLeaveColor.ToNativeColor());
                leaveActionView.Click += (sender, e) => this.OnLeaveActionClickEvent?.Invoke(this, null);
            }

            if (this.FindViewById(Resource.Id.wishlist_add_to_cart_action_frame) is FrameLayout addToCartActionView)
            {
                addToCartActionView.SetBackgroundColor(AppColors.ButtonAddColor.ToNativeColor());
                addToCartActionView.Click += (sender, e) => this.OnAddToCartActionClickEvent?.Invoke(this, null);
            }
        }
    }
}
