// Stands in for MvvmCross's list helpers (MvvmCross.Binding.Extensions): Count, GetPosition and ElementAt on an untyped item source.
using System.Collections;

namespace MvvmCross.Binding.Extensions
{
    public static class MvxEnumerableExtensions
    {
        /// <summary>
        /// 0 for no items (null).
        /// </summary>
        public static int Count(this IEnumerable items)
        {
            if (items == null)
            {
                return 0;
            }

            if (items is ICollection collection)
            {
                return collection.Count;
            }

            var count = 0;
            foreach (var item in items)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// The index of the first item equal to the given one, or -1.
        /// </summary>
        public static int GetPosition(this IEnumerable items, object item)
        {
            var position = 0;
            foreach (var candidate in items)
            {
                if (Equals(candidate, item))
                {
                    return position;
                }

                position++;
            }

            return -1;
        }

        /// <summary>
        /// The item at the position, or null when the position is outside the items.
        /// </summary>
        public static object ElementAt(this IEnumerable items, int position)
        {
            if (items is IList list)
            {
                return position >= 0 && position < list.Count ? list[position] : null;
            }

            var index = 0;
            foreach (var item in items)
            {
                if (index == position)
                {
                    return item;
                }

                index++;
            }

            return null;
        }
    }
}
