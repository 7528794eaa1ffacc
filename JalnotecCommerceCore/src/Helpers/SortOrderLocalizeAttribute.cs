/*
 * Sort order attribute with a localized group title, and a localized display title that ends in an
 * up or down arrow.
 */
using Jalnotec.Commerce.API.Services.Attributes;
using static Jalnotec.Commerce.Core.Services.LocalizationExtensions;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class SortOrderLocalizeAttribute : SortOrderAttribute
    {
        /// <summary>
        /// Example: title "Name", value "name", Descending gives the display "&lt;localized
        /// Name&gt; ↓" and the value "name DESC". Ascending gives "↑" and the value "name " with a
        /// trailing space.
        /// </summary>
        public SortOrderLocalizeAttribute(string title, string value, SortDirection sortDirection)
          : base(title.Localized(), $"{title.Localized()} {(sortDirection == SortDirection.Ascending ? "\u2191" : "\u2193")}", $"{value} {(sortDirection == SortDirection.Ascending ? string.Empty : "DESC")}")
        {

        }
    }
}
