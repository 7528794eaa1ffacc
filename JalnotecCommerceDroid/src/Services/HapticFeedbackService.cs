namespace Jalnotec.Commerce.Droid.Services
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Jalnotec.Commerce.Core.Services.Interfaces;

    /// <summary>
    /// Gives feedback through the device vibrator: a short pulse for a selection, a longer one
    /// for an outcome.
    /// </summary>
    public class HapticFeedbackService : IHapticFeedbackService
    {
        private const long SelectionMilliseconds = 10;

        private const long OutcomeMilliseconds = 50;

        public void PerformFeedback(HapticType type)
        {
            var vibrator = Application.Context.GetSystemService(Context.VibratorService) as Vibrator;
            if (vibrator == null)
            {
                return;
            }

            vibrator.Vibrate(type == HapticType.Selection ? SelectionMilliseconds : OutcomeMilliseconds);
        }
    }
}
