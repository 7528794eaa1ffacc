namespace Jalnotec.Commerce.API.Models.ContentManagement.Converters
{
    using System;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads a WidgetType from a number or a name. Names may carry a path ("Mobile/Carousel")
    /// and any case; an unknown or missing value is None, so one unknown widget does not spoil
    /// the page.
    /// </summary>
    public class PageWidgetTypeConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(WidgetType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Parse(JToken.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        internal static WidgetType Parse(JToken token)
        {
            return EnumNames.Parse(token, WidgetType.None);
        }
    }

    /// <summary>
    /// Lenient enum reading shared by the content converters.
    /// </summary>
    internal static class EnumNames
    {
        public static TEnum Parse<TEnum>(JToken token, TEnum unknown) where TEnum : struct, Enum
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return unknown;
            }

            if (token.Type == JTokenType.Integer)
            {
                var number = token.Value<int>();
                return Enum.IsDefined(typeof(TEnum), number) ? (TEnum)Enum.ToObject(typeof(TEnum), number) : unknown;
            }

            var name = token.ToString().Trim();
            var slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }

            name = name.Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
            foreach (var value in Enum.GetNames(typeof(TEnum)))
            {
                if (string.Equals(value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return Enum.Parse<TEnum>(value);
                }
            }

            return unknown;
        }
    }
}
