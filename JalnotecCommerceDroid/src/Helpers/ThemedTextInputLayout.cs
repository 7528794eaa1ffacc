/*
 * Text input layout that recolors its inner edit text's background tint and its hint color when
 * focus changes. It uses the primary color while focused and the light gray text color otherwise.
 * Both color lists are built once per instance from the shared app colors. The unfocused colors
 * are applied after inflation, and the focus handler swaps them.
 */
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Google.Android.Material.TextField;
using Jalnotec.Commerce.Droid;
using MvvmCross.Plugin.Color.Platforms.Android;
using AndroidX.AppCompat.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ThemedTextInputLayout : TextInputLayout
    {
        private TextInputEditText editText;
        private ColorStateList unfocusedColorStateList = ColorStateList.ValueOf(Core.AppColors.LightGrayTextColor.ToNativeColor());
        private ColorStateList focusedColorStateList = ColorStateList.ValueOf(Core.AppColors.PrimaryColor.ToNativeColor());

        public ThemedTextInputLayout(Context context) : base(context)
        {
            Initialize();
        }

        public ThemedTextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ThemedTextInputLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // The edit text is looked up by id after inflation, so the inflated layout must
            // contain a TextInputEditText with this id before colors can be set.
            editText = (TextInputEditText)FindViewById(Resource.Id.edittext_text_field);
            editText.FocusChange += OnFocusChange;

            SetupColors();
        }

        private void OnFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Posting defers the recolor to the view's message queue, so it runs after the focus
            // change event returns rather than inside it.
            Post(new Java.Lang.Runnable(() =>
            {
                SetupColors(e.HasFocus);
            }));
        }

        private void SetupColors(bool hasFocus = false)
        {
            var colorStateList = hasFocus ? focusedColorStateList : unfocusedColorStateList;

            editText.SupportBackgroundTintList = colorStateList;
            DefaultHintTextColor = colorStateList;
        }
    }
}
