// Stands in for the Azure Notification Hubs binding (Xamarin.Azure.NotificationHubs.Android): WindowsAzure.Messaging.NotificationHubs.
using System;
using Android.App;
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
    /// sets it on start); Start registers the running app with a hub; Deliver hands the listener a
    /// message, as a push from the hub would.
    /// </summary>
    public sealed class NotificationHub : Java.Lang.Object
    {
        private static Application startedBy;

        public static INotificationListener Listener { get; private set; }

        public static void SetListener(INotificationListener listener)
        {
            Listener = listener;
        }

        /// <summary>
        /// Registers the app with the hub of this name; pushes reach it from then on, for as long
        /// as this Application runs.
        /// </summary>
        public static void Start(Application application, string hubName, string connectionString)
        {
            startedBy = application;
            Console.WriteLine($"[NotificationHub] registered with hub {hubName}");
        }

        /// <summary>
        /// Delivers a push with this title and body to the kept listener; false when the running
        /// app has not started the hub or no listener has been set.
        /// </summary>
        public static bool Deliver(Context context, string title, string body)
        {
            var listener = Listener;
            if (listener == null || startedBy != Application.Context)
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
