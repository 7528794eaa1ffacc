/*
 * Builds the header row in code: the constructor creates the back button, the title and the
 * options button and adds them in that order, so the properties can be used as soon as the view
 * exists. The options button starts hidden and the back button visible. Back-button taps go to
 * BackButtonClick.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using Color = Android.Graphics.Color;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// Screen header: a back button, the title and a list-options button in one row. The back
    /// button goes back through the hosting activity unless SetBackEvent names another handler.
    /// </summary>
    public class DefaultToolbar : LinearLayout
    {
        private ImageButton backButton;
        private TextView titleTextView;
        private ImageButton listOptionsButton;
        /// <summary>
        /// Set by SetBackEvent; setting it back to null brings back the activity's back navigation.
        /// </summary>
        private EventHandler backEvent;

        public DefaultToolbar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // Must run in the constructor, because the properties below use the child views
            // without null checks.
            this.Initialize();
        }

        public string TitleText
        {
            get => this.titleTextView.Text;
            set => this.titleTextView.Text = value;
        }

        /// <summary>
        /// Write-only; false uses Gone, so the title takes the freed space instead of leaving a
        /// gap.
        /// </summary>
        public bool HasBackButton
        {
            set => this.backButton.Visibility = value ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }

        public bool HasListOptions
        {
            set => this.listOptionsButton.Visibility = value ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// Tints the buttons.
        /// </summary>
        public Color PrimaryColor
        {
            set
            {
                this.backButton.SetColorFilter(value);
                this.listOptionsButton.SetColorFilter(value);
            }
        }

        public void SetTitleTextColor(Color color)
        {
            this.titleTextView.SetTextColor(color);
        }

        /// <summary>
        /// Replaces what the back button does.
        /// </summary>
        public void SetBackEvent(EventHandler handler)
        {
            this.backEvent = handler;
        }

        private void Initialize()
        {
            this.backButton = new ImageButton(this.Context) { ContentDescription = "Back" };
            this.titleTextView = new TextView(this.Context);
            this.listOptionsButton = new ImageButton(this.Context) { ContentDescription = "Options", Visibility = Android.Views.ViewStates.Gone };

            this.AddView(this.backButton);
            this.AddView(this.titleTextView);
            this.AddView(this.listOptionsButton);

            // SetBackEvent only swaps the stored delegate, so this one subscription is made once
            // and never changes.
            this.backButton.Click += this.BackButtonClick;
        }

        private void BackButtonClick(object sender, EventArgs e)
        {
            if (this.backEvent != null)
            {
                this.backEvent(this, e);
                // Returning here keeps the activity's back navigation from also running after a
                // custom handler.
                return;
            }

            (this.Context as Activity)?.OnBackPressed();
        }
    }
}
