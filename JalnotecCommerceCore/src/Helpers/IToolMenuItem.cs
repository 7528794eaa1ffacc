/*
 * Describes one tool menu entry: its title, its selection state and an Action to invoke.
 */
namespace Jalnotec.Commerce.Core.Helpers
{
    using System;

    public interface IToolMenuItem
    {
        string Title { get; set; }

        bool IsSelected { get; set; }

        Action Action { get; set; }
    }
}
