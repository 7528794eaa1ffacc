namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Device service: analytics events and error reports.
    /// </summary>
    public interface ITrackingService
    {
        void TrackEvent(AnalyticsEvent analyticsEvent);

        /// <summary>Reports an error, with optional named details.</summary>
        void TrackException(Exception exception, IDictionary<string, string> properties = null);
    }

    /// <summary>
    /// An analytics event: a name, the screen it happened on and named properties.
    /// </summary>
    public class AnalyticsEvent
    {
        public AnalyticsEvent(string name, string screenName)
        {
            Name = name;
            ScreenName = screenName;
            Properties = new Dictionary<string, string>();
        }

        public string Name { get; }

        public string ScreenName { get; }

        public Dictionary<string, string> Properties { get; }

        /// <summary>Adds (or replaces) a property; the value is kept as text.</summary>
        public AnalyticsEvent WithProperty(string key, object value)
        {
            if (key != null)
            {
                Properties[key] = value?.ToString();
            }

            return this;
        }
    }
}
