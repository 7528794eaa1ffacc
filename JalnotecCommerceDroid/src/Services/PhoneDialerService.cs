namespace Jalnotec.Commerce.Droid.Services
{
    using Android.Content;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Platforms.Android;

    /// <summary>
    /// Opens the device's dialer with a number filled in; the user starts the call.
    /// </summary>
    public class PhoneDialerService : IPhoneDialerService
    {
        /// <summary>
        /// Does nothing for an empty number, when no screen is on top or when no dialer is there.
        /// </summary>
        public void Dial(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                return;
            }

            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity == null)
            {
                return;
            }

            var dialIntent = new Intent("android.intent.action.DIAL");
            dialIntent.SetFlags(ActivityFlags.NewTask);
            dialIntent.SetData(Android.Net.Uri.Parse("tel:" + number.Trim()));

            try
            {
                activity.StartActivity(dialIntent);
            }
            catch (ActivityNotFoundException)
            {
            }
        }
    }
}
