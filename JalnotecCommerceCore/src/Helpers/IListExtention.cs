/*
 * Adds a ForEach to any IList that calls the action on each element in enumeration order.
 */
using System.Collections.Generic;
using System;

namespace Jalnotec.Commerce.Core.Helpers
{
    public static class IListExtention
    {
        public static void ForEach<T>(this IList<T> list, Action<T> action)
        {
            foreach (var entry in list)
            {
                action(entry);
            }
        }
    }
}
