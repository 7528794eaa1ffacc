// Stands in for the Azure Notification Hubs binding (Xamarin.Azure.NotificationHubs.Android): WindowsAzure.Messaging.NotificationHubs.
using Android.Content;

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    public interface INotificationMessage
    {
        string Title { get; }

        string Body { get; }
    }

    /// <summary>
    /// The hub that hands incoming pushes to the app. SetListener keeps the listener (SplashScreen
    /// sets it on start); Deliver hands it a message, as a push from the hub would.
    /// </summary>
    public sealed class NotificationHub : Java.Lang.Object
    {
        public static INotificationListener Listener { get; private set; }

        public static void SetListener(INotificationListener listener)
        {
            Listener = listener;
        }

        /// <summary>
        /// Delivers a push with this title and body to the kept listener; false when no listener
        /// has been set yet.
        /// </summary>
        public static bool Deliver(Context context, string title, string body)
        {
            var listener = Listener;
            if (listener == null)
            {
                return false;
            }

            listener.OnPushNotificationReceived(context, new NotificationMessage(title, body));
            return true;
        }

        private sealed class NotificationMessage : Java.Lang.Object, INotificationMessage
        {
            public NotificationMessage(string title, string body)
            {
                this.Title = title;
                this.Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
