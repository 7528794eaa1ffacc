using System.Linq;
using Android.App;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Job 40: push notifications, after the app starts as Android starts it.</summary>
    [Collection("App")]
    public class PushTests
    {
        [Fact]
        public void PushHandedToTheListenerIsShownOnTheChannelTheSplashScreenMade()
        {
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
