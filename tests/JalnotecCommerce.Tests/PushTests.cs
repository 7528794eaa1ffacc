using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Jalnotec.Commerce.Core.Services.Interfaces;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Push notifications, after the app starts as Android starts it.</summary>
    [Collection("App")]
    public class PushTests
    {
        [Fact]
        public async Task PushArrivesOnTheChannelTheSplashScreenMadeOnlyOnceTheAppStartedTheHub()
        {
            // The shipped configuration has push off: the app registers with no hub.
            var app = await new AppHarness().Start();
            Assert.False(NotificationHub.Deliver(Application.Context, "Order shipped", "WEB1001 is on its way"));

            // The values read from Configuration.json as a configuration with push turned on gives them; the launcher starts again.
            var configuration = app.Resolve<IAppConfigurationService>();
            foreach (var (name, value) in new (string, object)[] { ("AzurePushNotificationsEnabled", true), ("NotificationHubName", "jalnotec-hub"), ("ListenConnectionString", "Endpoint=sb://127.0.0.1/") })
            {
                configuration.GetType().GetField($"<{name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configuration, value);
            }
            new Jalnotec.Commerce.Example.Device().Start();

            Assert.True(NotificationHub.Deliver(Application.Context, "Order shipped", "WEB1001 is on its way"));
            var channel = NotificationManager.Channels.Single(c => c.Id == "jalnotec_commerce_notifications");
            var shown = NotificationManager.Shown.Last().Value;
            Assert.Equal(channel.Id, shown.ChannelId);
            Assert.Equal("Order shipped", shown.Title);
            Assert.Equal("WEB1001 is on its way", shown.Text);
        }
    }
}
