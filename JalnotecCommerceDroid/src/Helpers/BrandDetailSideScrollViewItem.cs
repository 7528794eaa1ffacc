/*
 * Brand detail side-scroll item view whose bindings depend on the runtime type of its DataContext.
 * A BrandCategory shows its short description and a BrandProductLine shows its name, and both feed
 * their IsLoading into the setter here. The attach flag set in the window callbacks gates that
 * setter, so loading changes reach the child views only while the control is in a window.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Util;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Android.Views.Animations;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class BrandDetailSideScrollViewItem : MvxFrameControl
    {
        /// <summary>
        /// Tracks window attachment. IsLoading reads it and drops any value set while the view is
        /// detached; the value is not replayed on attach.
        /// </summary>
        private bool isAttachedToWindow;

        public BrandDetailSideScrollViewItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public BrandDetailSideScrollViewItem(int templateId, Context context, IAttributeSet attrs) : base(templateId, context, attrs)
        {
            Initialize();
        }

        public BrandDetailSideScrollViewItem(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        private void Initialize()
        {
            // DelayBind defers the binding set until a DataContext is available, so the type
            // checks below see the bound item. Any other item type leaves the view unbound.
            this.DelayBind(() =>
            {
                var itemName = (TextView)FindViewById(Resource.Id.sideScrollView_item_name);

                if (DataContext is BrandCategory)
                {
                    var set = this.CreateBindingSet<BrandDetailSideScrollViewItem, BrandCategory>();
                    set.Bind(this).For("IsLoading").To(vm => vm.IsLoading);
                    set.Bind(itemName).To(vm => vm.CategoryShortDescription);
                    set.Apply();
                }
                else if (DataContext is BrandProductLine)
                {
                    var set = this.CreateBindingSet<BrandDetailSideScrollViewItem, BrandProductLine>();
                    set.Bind(this).For("IsLoading").To(vm => vm.IsLoading);
                    set.Bind(itemName).To(vm => vm.Name);
                    set.Apply();
                }
            });
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            isAttachedToWindow = true;
        }

        protected override void OnDetachedFromWindow()
        {
            isAttachedToWindow = false;
            base.OnDetachedFromWindow();
        }
        public bool IsLoading
        {
            set
            {
                if (!isAttachedToWindow)
                {
                    return;
                }

                var itemView = FindViewById(Resource.Id.sidescrollview_item_parent);
                // True restores the parent view at full opacity and makes it visible. False fades
                // it out over 250 ms, and FillAfter keeps it transparent after the animation ends
                // rather than changing its Visibility.
                if (value)
                {
                    itemView.Alpha = 1;
                    itemView.Visibility = ViewStates.Visible;
                    return;
                }

                var animation = new AlphaAnimation(1f, 0f);
                animation.Duration = 250;
                animation.FillAfter = true;

                itemView.StartAnimation(animation);
            }
        }
    }
}
