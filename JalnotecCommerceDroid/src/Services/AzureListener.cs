/*
 * Shows each push message from Azure Notification Hubs as a local notification. It uses the
 * message's title and body, posts on the channel whose id comes from string resources, and clears
 * the notification when it is tapped.
 */
using System;
using AndroidX.Core.App;
using Android.App;
using Android.Content;
using WindowsAzure.Messaging.NotificationHubs;

namespace Jalnotec.Commerce.Droid.Services
{
	internal class AzureListener : Java.Lang.Object, INotificationListener
	{
		public void OnPushNotificationReceived(Context context, INotificationMessage message)
		{
			NotificationCompat.Builder builder = new NotificationCompat.Builder(context, context.GetString(Resource.String.default_notification_channel_id));
			builder.SetContentTitle(message.Title)
				   .SetSmallIcon(Resource.Drawable.c_admin_notification)
				   .SetContentText(message.Body)
				   .SetAutoCancel(true)
			       .SetShowWhen(false);

			NotificationManager notificationManager = NotificationManager.FromContext(context);
			// The fixed id 0 makes each new message replace the previous notification instead of
			// adding another.
			notificationManager.Notify(0, builder.Build());
		}
	}
}
