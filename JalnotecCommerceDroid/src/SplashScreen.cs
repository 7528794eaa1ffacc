/*
 * Acts as the portrait launcher activity. Through the MvvmCross splash base it shows the splash
 * layout while setup runs, and because of NoHistory it is not kept on the back stack. During
 * creation it registers a notification channel, initializes Firebase and attaches the Azure
 * Notification Hubs listener. It starts the hub only when the app configuration enables push.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Firebase;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Droid.Services;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using WindowsAzure.Messaging.NotificationHubs;
using static Android.OS.Build;

namespace Jalnotec.Commerce.Droid
{
    [Activity(
        MainLauncher = true,
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_round_launcher",
        Theme = "@style/AppTheme.Splash",
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen()
            : base(Resource.Layout.SplashScreen)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            // The base OnCreate runs first, so the IoC container is ready when the configuration
            // service is resolved below.
            base.OnCreate(bundle);

            CreateNotificationChannel();

            FirebaseApp.InitializeApp(this);

            // The listener is attached whether or not the hub is started below.
            NotificationHub.SetListener(new AzureListener());

            // The hub is started only when Configuration.json turns push on.
            var configuration = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            if (configuration.AzurePushNotificationsEnabled)
            {
                NotificationHub.Start(this.Application, configuration.NotificationHubName, configuration.ListenConnectionString);
            }
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API level 26; on older versions the method
            // returns without creating one.
            if ((int)VERSION.SdkInt < 26)
            {
                return;
            }

            // The channel id comes from a string resource, while the second argument is the
            // user-visible channel name.
            var channel = new NotificationChannel(
                GetString(Resource.String.default_notification_channel_id),
                "channel_b2bmobile",
                NotificationImportance.Default);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
