namespace Jalnotec.Commerce.API.Models.ContentManagement.Converters
{
    using System;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads an action of an actions widget. Its type may be a number or a name in any case
    /// ("wishLists", "wish_lists"); an unknown type gives ActionType.Unknown rather than an error.
    /// </summary>
    public class ActionConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ActionsWidget.Action);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type != JTokenType.Object)
            {
                return null;
            }

            var json = (JObject)token;
            var typeProperty = json.Property("type", StringComparison.OrdinalIgnoreCase);
            var action = new ActionsWidget.Action
            {
                Type = EnumNames.Parse(typeProperty?.Value, ActionType.Unknown)
            };
            typeProperty?.Remove();

            using (var objectReader = json.CreateReader())
            {
                serializer.Populate(objectReader, action);
            }

            return action;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
