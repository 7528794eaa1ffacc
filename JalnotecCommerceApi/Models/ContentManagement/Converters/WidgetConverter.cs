/*
 * Turns one widget JSON object into a concrete widget subclass in three steps. It reads the type
 * property case-insensitively, maps it through PageWidgetTypeConverter.Parse and Create to a new
 * instance, and then lets the serializer populate that instance from the remaining properties. The
 * converter only reads; writing throws.
 */
namespace Jalnotec.Commerce.API.Models.ContentManagement.Converters
{
    using System;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads a widget of the mobile content server into the class its "type" names (for example
    /// "Carousel" gives a CarouselWidget). An unknown type gives a plain Widget, which keeps its
    /// Id and place but is not shown.
    /// </summary>
    public class WidgetConverter : JsonConverter
    {
        /// <summary>
        /// Returning false makes Json.NET write widgets with its default serializer, so WriteJson
        /// is never reached.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Only the exact Widget type matches, so a property declared as a subclass is read by the
        /// default contract and not here.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Widget);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // A token that is not an object, such as null or an array, gives null instead of a
            // widget.
            if (token.Type != JTokenType.Object)
            {
                return null;
            }

            var json = (JObject)token;
            var typeProperty = json.Property("type", StringComparison.OrdinalIgnoreCase);
            var widget = Create(PageWidgetTypeConverter.Parse(typeProperty?.Value));
            // The type property is removed before Populate, so it is not read a second time onto
            // the widget.
            typeProperty?.Remove();

            using (var objectReader = json.CreateReader())
            {
                // Populate fills the instance already chosen, so it does not come back into this
                // converter as a fresh Widget deserialization would.
                serializer.Populate(objectReader, widget);
            }

            return widget;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static Widget Create(WidgetType type)
        {
            switch (type)
            {
                case WidgetType.Carousel:
                    return new CarouselWidget();
                case WidgetType.CarouselSlide:
                    return new CarouselSlideWidget();
                case WidgetType.Actions:
                    return new ActionsWidget();
                case WidgetType.ProductCarousel:
                    return new ProductCarouselWidget();
                case WidgetType.SearchHistory:
                    return new SearchHistoryWidget();
                case WidgetType.Spacer:
                    return new SpacerWidget();
                case WidgetType.Header:
                    return new HeaderWidget();
                case WidgetType.PreviousOrders:
                    return new PreviousOrdersWidget();
                case WidgetType.CurrentLocation:
                    return new CurrentLocationWidget();
                case WidgetType.LocationNote:
                    return new LocationNoteWidget();
                case WidgetType.RecentBinNote:
                    return new RecentBinNoteWidget();
                // Any other value, including None for an unknown or missing type, falls back to a
                // plain Widget.
                default:
                    return new Widget();
            }
        }
    }
}
