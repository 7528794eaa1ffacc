namespace Jalnotec.Commerce.API.Services.Attributes
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Put on the values of a sort order enum: the group title (the field sorted on), the
    /// display title (with its direction) and the value sent to the server's sort parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SortOrderAttribute : Attribute
    {
        public SortOrderAttribute(string groupTitle, string title, string value)
        {
            GroupTitle = groupTitle;
            Title = title;
            Value = value;
        }

        public string GroupTitle { get; }

        public string Title { get; }

        public string Value { get; }

        /// <summary>The server sort value of an enum value; null when it has none.</summary>
        public static string GetSortOrderValue<T>(T sortOrder)
        {
            return Find(sortOrder)?.Value;
        }

        public static string GetSortOrderTitle<T>(T sortOrder)
        {
            return Find(sortOrder)?.Title;
        }

        public static string GetSortOrderGroupTitle<T>(T sortOrder)
        {
            return Find(sortOrder)?.GroupTitle;
        }

        internal static SortOrderAttribute Find(object sortOrder)
        {
            if (sortOrder == null)
            {
                return null;
            }

            var type = sortOrder.GetType();
            var field = type.GetField(sortOrder.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<SortOrderAttribute>(true);
        }
    }

    public static class SortOrderAttributeExtensions
    {
        /// <summary>The server sort value of an enum value; null when it has none.</summary>
        public static string GetSortOrderValue(this Enum sortOrder)
        {
            return SortOrderAttribute.Find(sortOrder)?.Value;
        }
    }
}
