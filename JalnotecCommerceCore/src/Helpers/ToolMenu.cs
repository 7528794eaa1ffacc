/*
 * General tool menu in which choosing a different item runs that item's Action.
 */
using System;
using System.Collections.Generic;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class ToolMenu : IToolMenu
    {
        private IToolMenuItem selected;

        public string Title { get; set; }

        public Action OnDismissHandler { get; set; }

        public void Select(int index)
        {
            // Out-of-range indexes, including any index on an empty list, are ignored.
            if (index < 0 || index >= Items.Count)
            {
                return;
            }

            Selected = Items[index];
        }

        public IToolMenuItem Selected
        {
            get => selected;
            set
            {
                // Reference comparison means re-selecting the current item does not run its action
                // again. Setting null clears the selection without invoking anything, and no
                // item's IsSelected flag is touched.
                if (value != selected)
                {
                    selected = value;
                    selected?.Action?.Invoke();
                }
            }
        }

        public IList<IToolMenuItem> Items { get; set; } = new List<IToolMenuItem>();
    }
}
