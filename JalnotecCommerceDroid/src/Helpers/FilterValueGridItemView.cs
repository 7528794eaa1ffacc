/*
 * Draws one filter value cell whose look follows its selected state. Setting IsSelected and
 * finishing inflation both call SetupView, which swaps the background drawable, tints the selected
 * one with the app's primary color, and recolors the child text view.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;
using Android.Util;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class FilterValueGridItemView : LinearLayout
    {
        private bool isSelected;

        public FilterValueGridItemView(Context context) : base(context)
        {
        }

        public FilterValueGridItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FilterValueGridItemView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                // The new value is stored before SetupView runs, because SetupView reads it back
                // through the getter.
                this.isSelected = value;
                this.SetupView();
            }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            // This runs after the child views exist, so the cell text can be found and styled for
            // the current state.
            this.SetupView();
        }

        private void SetupView()
        {
            // This holds a color resource id, not a color value; it is resolved through
            // ContextCompat.GetColor below.
            int textColor = 0;
            if (this.IsSelected)
            {
                this.SetBackgroundResource(Resource.Drawable.filter_item_selected);
                DrawableCompat.SetTint(this.Background, AppColors.PrimaryColor.ToNativeColor());
                textColor = Resource.Color.Bg2;
            }
            else
            {
                // The normal background gets no tint here.
                this.SetBackgroundResource(Resource.Drawable.filter_item_normal);
                textColor = Resource.Color.Bg1;
            }

            // If the text view is absent, only the background changes.
            if (FindViewById(Resource.Id.grid_cell_text) is TextView cellText)
            {
                cellText.SetTextColor(new Color(ContextCompat.GetColor(this.Context, textColor)));
            }
        }
    }
}
