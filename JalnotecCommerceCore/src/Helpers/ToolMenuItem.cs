/*
 * Basic menu entry: a title, a selection flag and the action that ToolMenu runs when the entry is
 * chosen.
 */
using System;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class ToolMenuItem : IToolMenuItem
    {
        public string Title { get; set; }

        public bool IsSelected { get; set; }

        public Action Action { get; set; }
    }
}
