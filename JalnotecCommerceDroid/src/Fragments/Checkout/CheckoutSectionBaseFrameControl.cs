/*
 * Provides the shared base for checkout section controls: a host Activity, a measured content
 * height and a holder that is told to resize. Subclasses call CalculateContentHeight after filling
 * a list; it walks every position, measures each row and sums the heights. It then adds the list's
 * vertical margins, stores the total in ContentHeight and calls the holder's UpdateHeight. It also
 * hides the soft keyboard when a bound flag turns true, and tints alert dialogs with the app's
 * primary colour.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views.InputMethods;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Checkout
{
    public class CheckoutSectionBaseFrameControl : MvxFrameControl
    {
        /// <summary>
        /// DismissKeyboard uses this field without a null check, so it must be set before that
        /// call.
        /// </summary>
        public Android.App.Activity Activity;
        public int ContentHeight;
        public ExpandableSectionListItemView FragmentHolder;

        public CheckoutSectionBaseFrameControl(Context context, IAttributeSet attrs) 
            : base(context, attrs)
        {
            this.Initialize();
        }

        public CheckoutSectionBaseFrameControl(int templateId, Context context, IAttributeSet attrs) 
            : base(templateId, context, attrs)
        {
            this.Initialize();
        }

        public CheckoutSectionBaseFrameControl(IntPtr javaReference, JniHandleOwnership transfer) 
            : base(javaReference, transfer)
        {
            this.Initialize();
        }

        private void Initialize()
        {
        }

        public virtual void UpdateHeight()
        {
        }

        /// <summary>
        /// Visible positions span FirstVisiblePosition to FirstVisiblePosition + ChildCount - 1.
        /// For example, first = 2 and 4 children cover 2..5, so position 4 maps to child 2.
        /// Position 7 falls outside that range, and the adapter builds a new view with no recycled
        /// view.
        /// </summary>
        private Android.Views.View GetVListViewItemByPosition(MvxListView listView, int position)
        {
            var first = listView.FirstVisiblePosition;
            var last = first + listView.ChildCount - 1;

            if (position < first || position > last)
            {
                return listView.Adapter.GetView(position, null, this);
            }

            var childIndex = position - first;
            return listView.GetChildAt(childIndex);
        }

        protected void CalculateContentHeight(MvxListView listView, int itemsCount)
        {
            var adapter = listView.Adapter;

            int totalHeight = 0;
            Android.Views.View itemView;

            // If any row comes back null, the method returns at once. ContentHeight and the holder
            // then keep their previous state.
            for (int i = 0; i < itemsCount; i++)
            {
                itemView = this.GetVListViewItemByPosition(listView, i);
                if (itemView == null)
                {
                    return;
                }

                // Measuring with spec 0 (unspecified) lets each row report its natural height.
                // Taking the larger of that and the laid-out Height avoids undercounting rows
                // already on screen.
                itemView.Measure(0, 0);
                var itemHeight = Math.Max(itemView.MeasuredHeight, itemView.Height);
                totalHeight += itemHeight;
            }

            // The list's layout parameters must be FrameLayout.LayoutParams, or this cast throws.
            // For example, rows of 48, 48 and 96 with 8 top and 8 bottom margin give 208.
            var marginLayoutParams = (Android.Widget.FrameLayout.LayoutParams)listView.LayoutParameters;
            if (marginLayoutParams != null)
            {
                totalHeight += marginLayoutParams.BottomMargin;
                totalHeight += marginLayoutParams.TopMargin;
            }

            this.ContentHeight = totalHeight;

            this.FragmentHolder?.UpdateHeight();
        }

        public bool ShouldClearFocus
        {
            set
            {
                if (value)
                {
                    this.DismissKeyboard();
                }
            }
        }

        protected void DismissKeyboard()
        {
            var activity = this.Activity;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);

            // The keyboard is hidden only when the input method is taking text and some view has
            // focus. Focus is then cleared so the field does not reopen it.
            if (inputMethodManager != null && inputMethodManager.IsAcceptingText && activity.CurrentFocus != null)
            {
                inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
                activity.CurrentFocus.ClearFocus();
            }
        }

        protected void SetDialogColors(Android.App.AlertDialog dialog)
        {
            dialog.SetColor(AppColors.PrimaryColor.ToNativeColor());
        }
    }
}
