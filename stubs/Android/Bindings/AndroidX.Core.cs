// Stands in for the AndroidX Core binding (Xamarin.AndroidX.Core): AndroidX.Core.Content, .App, .Graphics, .Graphics.Drawable.
using Android.Content;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id)
        {
            // Gives 0 for every id in this stub, unlike AndroidX, which returns the colour
            // resource's ARGB value.
            return 0;
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>Keeps what it is given; Build makes the notification of it on the builder's channel.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly string channelId;
            private string title;
            private string text;
            private int smallIcon;
            private bool autoCancel;

            public Builder(Context context, string channelId)
            {
                this.channelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                this.smallIcon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                this.autoCancel = autoCancel;
                return this;
            }

            public Builder SetShowWhen(bool show)
            {
                return this;
            }

            public Android.App.Notification Build()
            {
                return new Android.App.Notification(this.channelId, this.title, this.text, this.smallIcon, this.autoCancel);
            }
        }
    }
}

namespace AndroidX.Core.Graphics
{
    public enum BlendModeCompat
    {
        SrcAtop,
    }

    public class BlendModeColorFilterCompat : Java.Lang.Object
    {
        public static Android.Graphics.ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat blendModeCompat)
        {
            // Null here; AndroidX returns a colour filter for SrcAtop.
            return null;
        }
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public class DrawableCompat : Java.Lang.Object
    {
        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint)
        {
        }
    }
}
