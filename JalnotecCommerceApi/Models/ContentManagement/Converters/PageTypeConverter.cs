namespace Jalnotec.Commerce.API.Models.ContentManagement.Converters
{
    using System;
    using Jalnotec.Commerce.API.Models.ContentManagement.Pages;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads a PageType from a number or a name (any case, optionally with a path such as
    /// "Mobile/Shop"); an unknown or missing value is None.
    /// </summary>
    public class PageTypeConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PageType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return EnumNames.Parse(JToken.Load(reader), PageType.None);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
