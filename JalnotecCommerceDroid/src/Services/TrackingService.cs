namespace Jalnotec.Commerce.Droid.Services
{
    using System;
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Utils.Logger;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;

    /// <summary>
    /// Sends analytics events and error reports to App Center. Setup registers it per resolve,
    /// so it holds no state; App Center itself is started once through GetInstance().Initialize().
    /// </summary>
    public class TrackingService : ITrackingService
    {
        private const string AppCenterSecret = "APPCENTER_SECRET_PLACEHOLDER";

        private const string ScreenNameProperty = "ScreenName";

        private static readonly TrackingService Instance = new TrackingService();

        private static readonly object StartLock = new object();

        private static bool isStarted;

        public static TrackingService GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Starts App Center with analytics and crash reporting; later calls do nothing.
        /// </summary>
        public void Initialize()
        {
            lock (StartLock)
            {
                if (isStarted)
                {
                    return;
                }

                AppCenter.Start(AppCenterSecret, typeof(Analytics), typeof(Crashes));
                isStarted = true;
            }
        }

        /// <summary>
        /// The event's screen name travels as one more property.
        /// </summary>
        public void TrackEvent(AnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent == null)
            {
                return;
            }

            var properties = new Dictionary<string, string>(analyticsEvent.Properties);
            if (!string.IsNullOrEmpty(analyticsEvent.ScreenName))
            {
                properties[ScreenNameProperty] = analyticsEvent.ScreenName;
            }

            Analytics.TrackEvent(analyticsEvent.Name, properties);
        }

        /// <summary>
        /// Reported to App Center and written to the app log.
        /// </summary>
        public void TrackException(Exception exception, IDictionary<string, string> properties = null)
        {
            if (exception == null)
            {
                return;
            }

            Logger.LogErrorException("Tracked exception", exception);
            Crashes.TrackError(exception, properties);
        }
    }
}
