/*
 * Wires a picker row layout together once its children are inflated. OnFinishInflate looks up a
 * half-width container, a label, a border strip and a spinner by resource id. It shows or hides
 * the container from IsHalfScreen, colors the label and border, and subscribes to the spinner.
 * Afterwards IsValid recolors the border, and each spinner selection is copied into the attached
 * ViewModel.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross.Plugin.Color.Platforms.Android;
using Xamarin.Essentials;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class PickerBorderedView : LinearLayout
    {
        private View halfView;
        private View borderView;
        /// <summary>
        /// Only read in OnFinishInflate, so IsHalfScreen must be set before inflation completes;
        /// later changes do not alter the container's visibility.
        /// </summary>
        private bool isHalfView;

        public bool IsHalfScreen
        {
            get
            {
                return this.isHalfView;
            }
            set
            {
                this.isHalfView = value;
            }
        }

        public PickerBorderedView(Android.Content.Context context) : base(context)
        {
        }

        public PickerBorderedView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PickerBorderedView(Android.Content.Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public DefaultPickerTextCellViewModel ViewModel { get; set; }

        /// <summary>
        /// Write-only; until OnFinishInflate has found the border view, setting it has no effect.
        /// </summary>
        public bool IsValid
        {
            set
            {
                if(this.borderView != null)
                {
                    this.borderView.SetBackgroundColor(value
                        ? AppColors.LightGrayTextColor.ToNativeColor()
                        : AppColors.InvalidColor.ToNativeColor()
                    );
                }
            }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            this.halfView = FindViewById(Resource.Id.container_half_view);
            if(this.halfView != null)
            {
                this.halfView.Visibility = this.isHalfView ? ViewStates.Visible : ViewStates.Gone;
            }

            TextView labelView = (TextView)FindViewById(Resource.Id.txt_field_label);
            // The label gets InvalidColor here whatever IsValid is later set to.
            labelView.SetTextColor(AppColors.InvalidColor.ToNativeColor());

            this.borderView = FindViewById(Resource.Id.txt_border_view);
            if(this.borderView != null)
            {
                this.borderView.SetBackgroundColor(AppColors.LightGrayTextColor.ToNativeColor());
            }

            DefaultValueSpinner spinner = (DefaultValueSpinner)FindViewById(Resource.Id.spPickerArrayList);
            // Removing the handler before adding it keeps it attached at most once if this runs
            // again.
            spinner.OnItemPositionSelected -= OnItemSelected;
            spinner.OnItemPositionSelected += OnItemSelected;
        }

        /// <summary>
        /// The two lists are indexed in parallel: position 2 sets SelectedValue to
        /// AvailableValues[2] and Value to AvailableValueDescriptions[2].
        /// </summary>
        private void OnItemSelected(object sender, int position)
        {
            if(this.ViewModel != null && this.ViewModel.AvailableValues != null)
            {
                this.ViewModel.SelectedValue = this.ViewModel.AvailableValues[position];
                this.ViewModel.Value = this.ViewModel.AvailableValueDescriptions[position];
            }
        }
    }
}
