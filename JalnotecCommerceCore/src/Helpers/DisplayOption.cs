/*
 * Menu item for one sort group, holding its primary order and the alternative that SortToolMenu
 * switches to on a repeat tap.
 */
using System;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class DisplayOption<T> : IToolMenuItem where T : struct
    {
        public bool IsSelected { get; set; }

        public string Title { get; set; }

        public Action Action { get; set; }

        public T? SortOrder { get; set; }

        public T? OppositeSortOrder { get; set; }
    }
}
