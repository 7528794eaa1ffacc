/*
 * String-keyed store of navigation values built on Dictionary. Set adds or replaces, and Remove
 * ignores keys that are absent.
 */
using System.Collections.Generic;
using Jalnotec.Commerce.Core.Services.Interfaces;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class NavigationState : Dictionary<string, object>, INavigationState
    {
        /// <summary>
        /// These members use new rather than override, so code holding the object as a Dictionary
        /// reference calls the base methods instead.
        /// </summary>
        public new bool TryGetValue(string type, out object value)
        {
            return base.TryGetValue(type, out value);
        }

        /// <summary>
        /// Example: Set("a", 1) followed by Set("a", 2) leaves one entry holding 2 instead of
        /// throwing on the duplicate key.
        /// </summary>
        public void Set(string type, object value)
        {
            if (ContainsKey(type))
            {
                this[type] = value;
            }
            else
            {
                Add(type, value);
            }
        }

        public new void Remove(string type)
        {
            if (ContainsKey(type))
            {
                base.Remove(type);
            }
        }
    }
}
