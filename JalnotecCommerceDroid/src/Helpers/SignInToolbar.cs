using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Header of the sign-in screens: a back button, the title and a cancel button. The screen
    /// binds cancelButton to its cancel command; back goes back through the hosting activity.
    /// </summary>
    public class SignInToolbar : LinearLayout
    {
        /// <summary>
        /// Public so a screen can bind its click to a command.
        /// </summary>
        public readonly Button cancelButton;

        private readonly ImageButton backButton;
        private readonly TextView titleTextView;

        public SignInToolbar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.backButton = new ImageButton(context) { ContentDescription = "Back" };
            this.titleTextView = new TextView(context);
            this.cancelButton = new Button(context);

            this.AddView(this.backButton);
            this.AddView(this.titleTextView);
            this.AddView(this.cancelButton);

            this.backButton.Click += this.BackButtonClick;
        }

        public string ToolBarTitle
        {
            get => this.titleTextView.Text;
            set => this.titleTextView.Text = value;
        }

        public string CancelButtonTitle
        {
            get => this.cancelButton.Text;
            set => this.cancelButton.Text = value;
        }

        public bool HasBackButton
        {
            set => this.backButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
        }

        public bool HasCancelButton
        {
            set => this.cancelButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
        }

        private void BackButtonClick(object sender, EventArgs e)
        {
            (this.Context as Activity)?.OnBackPressed();
        }
    }
}
