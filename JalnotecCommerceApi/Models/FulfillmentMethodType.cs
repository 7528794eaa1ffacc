namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// How the order reaches the customer; Description() is the text Session.FulfillmentMethod holds.
    /// </summary>
    public enum FulfillmentMethodType
    {
        [Description("Ship")]
        Ship,

        [Description("PickUp")]
        Pickup,

        [Description("Delivery")]
        Delivery,
    }

    public static class EnumDescriptionExtensions
    {
        /// <summary>The value's [Description] text, else its name.</summary>
        public static string Description(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
